// Stands in for Microsoft Project's project document (Microsoft.Office.Interop.MSProject.Project), read from
// Microsoft Project's XML format (MSPDI): Project/Tasks/Task, Resources and Assignments.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Office.Interop.MSProject
{
    public partial interface _IProjectDoc
    {
        string Name { get; }
    }

    public partial class Project : _IProjectDoc
    {
        private _MSProject application;
        private string fullName;
        private double minutesPerDay = 480;
        private object statusDate = "NA";
        private object start;
        private object finish;
        private Tasks tasks;
        private Selection selection = new Selection(new List<Task>());

        public string Name
        {
            get { return System.IO.Path.GetFileName(fullName); }
        }

        public string FullName
        {
            get { return fullName; }
        }

        public double HoursPerDay
        {
            get { return minutesPerDay / 60; }
        }

        /// <summary>
        /// The status date, or "NA" when the file sets none.
        /// </summary>
        public object StatusDate
        {
            get { return statusDate; }
        }

        public object Start
        {
            get { return start; }
        }

        public object Finish
        {
            get { return finish; }
        }

        public Tasks Tasks
        {
            get { return tasks; }
        }

        /// <summary>
        /// Names of the task filters available to the project.
        /// </summary>
        public List<string> TaskFilterList
        {
            get { return application.FilterNames.ToList(); }
        }

        internal Selection Selection
        {
            get { return selection; }
        }

        internal Filter AppliedFilter { get; set; }

        internal double MinutesPerDay
        {
            get { return minutesPerDay; }
        }

        internal void SelectVisible()
        {
            List<Task> shown = tasks.Where(t => AppliedFilter == null || AppliedFilter.Passes(t)).ToList();
            if (AppliedFilter != null && AppliedFilter.ShowSummaryTasks)
            {
                shown = tasks.Where(t => shown.Any(s => s == t || s.IsBelow(t))).ToList();
            }
            selection = new Selection(shown);
        }

        internal static Project Load(_MSProject application, string fileName)
        {
            XElement root = XDocument.Load(fileName).Root;
            if (root == null || root.Name.LocalName != "Project")
            {
                throw new FormatException("not a Microsoft Project XML file");
            }

            Project project = new Project();
            project.application = application;
            project.fullName = fileName;
            project.minutesPerDay = Mspdi.Number(Mspdi.Child(root, "MinutesPerDay"), 480);
            project.statusDate = Mspdi.Date(Mspdi.Child(root, "StatusDate")) ?? "NA";
            project.start = Mspdi.Date(Mspdi.Child(root, "StartDate"));
            project.finish = Mspdi.Date(Mspdi.Child(root, "FinishDate"));

            Dictionary<string, string> resourceNames = Mspdi.Children(Mspdi.Child(root, "Resources"), "Resource")
                .ToDictionary(r => Mspdi.Value(r, "UID"), r => Mspdi.Value(r, "Name"));
            ILookup<string, string> assigned = Mspdi.Children(Mspdi.Child(root, "Assignments"), "Assignment")
                .Where(a => resourceNames.ContainsKey(Mspdi.Value(a, "ResourceUID")) && !string.IsNullOrEmpty(resourceNames[Mspdi.Value(a, "ResourceUID")]))
                .ToLookup(a => Mspdi.Value(a, "TaskUID"), a => resourceNames[Mspdi.Value(a, "ResourceUID")]);

            List<Task> list = new List<Task>();
            List<Task> outline = new List<Task>();
            foreach (XElement element in Mspdi.Children(Mspdi.Child(root, "Tasks"), "Task"))
            {
                // Blank rows (IsNull) are dropped here. Project's Tasks collection instead holds
                // Nothing for each blank row.
                if (Mspdi.Value(element, "UID") == "0" || Mspdi.Value(element, "IsNull") == "1")
                {
                    continue;
                }
                Task task = new Task(project, element, string.Join(",", assigned[Mspdi.Value(element, "UID")]));
                while (outline.Count > 0 && outline[outline.Count - 1].OutlineLevel >= task.OutlineLevel)
                {
                    outline.RemoveAt(outline.Count - 1);
                }
                if (outline.Count > 0)
                {
                    task.SetOutlineParent(outline[outline.Count - 1]);
                }
                outline.Add(task);
                list.Add(task);
            }
            project.tasks = new Tasks(list);
            if (list.Count > 0)
            {
                project.selection = new Selection(list.Take(1).ToList());
            }
            return project;
        }
    }

    /// <summary>
    /// Reading MSPDI elements whatever their XML namespace.
    /// </summary>
    internal static class Mspdi
    {
        internal static XElement Child(XElement parent, string name)
        {
            return parent == null ? null : parent.Elements().FirstOrDefault(e => e.Name.LocalName == name);
        }

        internal static IEnumerable<XElement> Children(XElement parent, string name)
        {
            return parent == null ? Enumerable.Empty<XElement>() : parent.Elements().Where(e => e.Name.LocalName == name);
        }

        internal static string Value(XElement parent, string name)
        {
            XElement child = Mspdi.Child(parent, name);
            return child == null ? null : child.Value.Trim();
        }

        internal static double Number(XElement element, double otherwise)
        {
            double value;
            return element != null && double.TryParse(element.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : otherwise;
        }

        internal static object Date(XElement element)
        {
            DateTime value;
            if (element != null && DateTime.TryParse(element.Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out value))
            {
                return value;
            }
            return null;
        }
    }

    public partial class Tasks : IEnumerable
    {
        private List<Task> items;

        internal Tasks(List<Task> items)
        {
            this.items = items;
        }

        public int Count
        {
            get { return items.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }

        internal IEnumerable<Task> Where(Func<Task, bool> predicate)
        {
            return items.Where(predicate);
        }
    }

    public partial class Selection
    {
        private Tasks tasks;

        internal Selection(List<Task> tasks)
        {
            this.tasks = new Tasks(tasks);
        }

        public Tasks Tasks
        {
            get { return tasks; }
        }
    }
}
