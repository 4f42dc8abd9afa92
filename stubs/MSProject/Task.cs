// Stands in for Microsoft Project's task (Microsoft.Office.Interop.MSProject.Task), read from one MSPDI Task element.
// Durations and slack are in minutes; a date the file does not set reads "NA", as Project shows it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.Office.Interop.MSProject
{
    public partial class Task
    {
        private static readonly string[] ConstraintNames = { "As Soon As Possible", "As Late As Possible", "Must Start On", "Must Finish On",
            "Start No Earlier Than", "Start No Later Than", "Finish No Earlier Than", "Finish No Later Than" };
        private static readonly string[] LinkTypes = { "FF", "FS", "SF", "SS" };
        private static Dictionary<string, string> customFieldNames;

        private Project project;
        private XElement element;
        private string resourceNames;
        private Task outlineParent;
        private List<Task> outlineChildren = new List<Task>();
        private Dictionary<string, string> customFields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        internal Task(Project project, XElement element, string resourceNames)
        {
            this.project = project;
            this.element = element;
            this.resourceNames = resourceNames;
            // Only the Text and Flag custom fields are read. Other extended attributes, such as
            // Number, Date or Cost fields, are ignored here, whereas Project reads them all.
            foreach (XElement attribute in Mspdi.Children(element, "ExtendedAttribute"))
            {
                string name;
                if (CustomFieldNames.TryGetValue(Mspdi.Value(attribute, "FieldID") ?? "", out name))
                {
                    customFields[name] = Mspdi.Value(attribute, "Value");
                }
            }
        }

        /// <summary>
        /// MSPDI FieldIDs of the custom fields Text1-Text30 and Flag1-Flag20.
        /// </summary>
        private static Dictionary<string, string> CustomFieldNames
        {
            get
            {
                if (customFieldNames == null)
                {
                    Dictionary<string, string> names = new Dictionary<string, string>();
                    for (int i = 1; i <= 30; i++)
                    {
                        int id = i <= 5 ? 188743731 + 3 * (i - 1) : i <= 10 ? 188743746 + i - 6 : 188743997 + i - 11;
                        names.Add(id.ToString(), "Text" + i);
                    }
                    for (int i = 1; i <= 20; i++)
                    {
                        names.Add((i <= 10 ? 188743752 + i - 1 : 188743972 + i - 11).ToString(), "Flag" + i);
                    }
                    customFieldNames = names;
                }
                return customFieldNames;
            }
        }

        public int ID
        {
            get { return (int)Mspdi.Number(Mspdi.Child(element, "ID"), 0); }
        }

        public int UniqueID
        {
            get { return (int)Mspdi.Number(Mspdi.Child(element, "UID"), 0); }
        }

        public string Name
        {
            get { return Mspdi.Value(element, "Name") ?? ""; }
        }

        /// <summary>
        /// Name of the project the task belongs to.
        /// </summary>
        public string Project
        {
            get { return project.Name; }
        }

        /// <summary>
        /// Path of an inserted project; none are read here.
        /// </summary>
        public string Subproject
        {
            get { return ""; }
        }

        public bool Marked { get; set; }

        public object Start
        {
            get { return DateOrNA("Start"); }
        }

        public object Finish
        {
            get { return DateOrNA("Finish"); }
        }

        public object Duration
        {
            get { return Minutes(Mspdi.Value(element, "Duration")); }
        }

        public object PercentComplete
        {
            get { return (int)Mspdi.Number(Mspdi.Child(element, "PercentComplete"), 0); }
        }

        public bool Summary
        {
            get { return Mspdi.Value(element, "Summary") == "1"; }
        }

        public bool Milestone
        {
            get { return Mspdi.Value(element, "Milestone") == "1"; }
        }

        public bool ExternalTask
        {
            get { return Mspdi.Value(element, "ExternalTask") == "1"; }
        }

        /// <summary>
        /// PjConstraint code: 0 ASAP, 1 ALAP, 2 MSO, 3 MFO, 4 SNET, 5 SNLT, 6 FNET, 7 FNLT.
        /// </summary>
        public object ConstraintType
        {
            get { return (int)Mspdi.Number(Mspdi.Child(element, "ConstraintType"), 0); }
        }

        public object ActualStart
        {
            get { return DateOrNA("ActualStart"); }
        }

        public object ActualFinish
        {
            get { return DateOrNA("ActualFinish"); }
        }

        public object BaselineFinish
        {
            get { return Mspdi.Date(Mspdi.Child(Baseline, "Finish")) ?? "NA"; }
        }

        /// <summary>
        /// Total slack in minutes (the file holds tenths of a minute).
        /// </summary>
        public object TotalSlack
        {
            get { return Mspdi.Number(Mspdi.Child(element, "TotalSlack"), 0) / 10; }
        }

        internal short OutlineLevel
        {
            get { return (short)Mspdi.Number(Mspdi.Child(element, "OutlineLevel"), 1); }
        }

        public Tasks OutlineChildren
        {
            get { return new Tasks(outlineChildren); }
        }

        public string ResourceNames
        {
            get { return resourceNames; }
        }

        /// <summary>
        /// The predecessors as Project shows them: "3,5SS+2 days,7FF-4 hrs" (IDs; FS written only with a lag).
        /// </summary>
        public string Predecessors
        {
            get
            {
                List<string> entries = new List<string>();
                foreach (XElement link in Mspdi.Children(element, "PredecessorLink"))
                {
                    string uid = Mspdi.Value(link, "PredecessorUID");
                    // A predecessor not in this file is left out here, whereas Project lists an
                    // external predecessor by its project path and ID.
                    Task predecessor = project.Tasks.Where(t => t.UniqueID.ToString() == uid).FirstOrDefault();
                    if (predecessor == null)
                    {
                        continue;
                    }
                    int type = (int)Mspdi.Number(Mspdi.Child(link, "Type"), 1);
                    string lag = Lag(Mspdi.Number(Mspdi.Child(link, "LinkLag"), 0) / 10, (int)Mspdi.Number(Mspdi.Child(link, "LagFormat"), 7));
                    string linkType = type >= 0 && type < LinkTypes.Length ? LinkTypes[type] : "FS";
                    entries.Add(predecessor.ID + (linkType == "FS" && lag.Length == 0 ? "" : linkType) + lag);
                }
                return string.Join(",", entries);
            }
        }

        internal void SetOutlineParent(Task parent)
        {
            outlineParent = parent;
            parent.outlineChildren.Add(this);
        }

        internal bool IsBelow(Task summary)
        {
            return outlineParent != null && (outlineParent == summary || outlineParent.IsBelow(summary));
        }

        internal static bool IsField(string fieldName)
        {
            string key = Key(fieldName);
            return Array.IndexOf(new string[] { "name", "id", "uniqueid", "start", "finish", "duration", "%complete", "percentcomplete", "summary",
                "milestone", "marked", "externaltask", "resourcenames", "constrainttype", "outlinelevel", "totalslack" }, key) >= 0
                || CustomFieldNames.ContainsValue(fieldName.Replace(" ", ""));
        }

        /// <summary>
        /// The value a filter test compares: numbers as double (durations and slack in days), yes/no fields as bool.
        /// </summary>
        internal object GetFieldValue(string fieldName)
        {
            switch (Key(fieldName))
            {
                case "name":
                    return Name;
                case "id":
                    return (double)ID;
                case "uniqueid":
                    return (double)UniqueID;
                case "start":
                    return Start;
                case "finish":
                    return Finish;
                case "duration":
                    return (double)Duration / project.MinutesPerDay;
                case "%complete":
                case "percentcomplete":
                    return (double)(int)PercentComplete;
                case "summary":
                    return Summary;
                case "milestone":
                    return Milestone;
                case "marked":
                    return Marked;
                case "externaltask":
                    return ExternalTask;
                case "resourcenames":
                    return ResourceNames;
                case "constrainttype":
                    return ConstraintNames[(int)ConstraintType];
                case "outlinelevel":
                    return (double)OutlineLevel;
                case "totalslack":
                    return (double)TotalSlack / project.MinutesPerDay;
            }
            string value;
            customFields.TryGetValue(fieldName.Replace(" ", ""), out value);
            if (Key(fieldName).StartsWith("flag"))
            {
                return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase) || string.Equals(value, "yes", StringComparison.OrdinalIgnoreCase);
            }
            return value ?? "";
        }

        private XElement Baseline
        {
            get { return Mspdi.Children(element, "Baseline").FirstOrDefault(b => Mspdi.Value(b, "Number") == "0"); }
        }

        private object DateOrNA(string name)
        {
            return Mspdi.Date(Mspdi.Child(element, name)) ?? "NA";
        }

        private static object Minutes(string duration)
        {
            return string.IsNullOrEmpty(duration) ? 0.0 : XmlConvert.ToTimeSpan(duration).TotalMinutes;
        }

        private static string Key(string fieldName)
        {
            return fieldName.Replace(" ", "").ToLowerInvariant();
        }

        private string Lag(double minutes, int format)
        {
            if (minutes == 0)
            {
                return "";
            }
            string sign = minutes > 0 ? "+" : "-";
            double value = Math.Abs(minutes);
            // Only format 3 gives minutes and format 5 hours. Every other LagFormat, weeks,
            // months, elapsed and percent lags included, is written in days here, whereas Project
            // writes each lag in its own unit.
            string unit = " day";
            if (format == 3)
            {
                unit = " min";
            }
            else if (format == 5)
            {
                value = value / 60;
                unit = " hr";
            }
            else
            {
                value = value / project.MinutesPerDay;
            }
            return sign + value.ToString("0.##", CultureInfo.InvariantCulture) + unit + (value == 1 ? "" : "s");
        }
    }
}
