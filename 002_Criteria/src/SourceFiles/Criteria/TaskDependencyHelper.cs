using System;
using System.Collections.Generic;
using System.Globalization;
using SPACommon;

namespace SPACriteria
{
    /// <summary>
    /// Reads the links between tasks from each task's Predecessors text as Microsoft Project writes it:
    /// comma separated predecessor IDs, each with an optional link type (FS, SS, FF, SF) and lag ("+2 days", "-4h", "+50%"),
    /// an external link written as the other project's path, '\' and the task's ID.
    /// </summary>
    public class TaskDependencyHelper
    {
        private Dictionary<string, List<string>> predecessors = new Dictionary<string, List<string>>();
        private Dictionary<string, List<string>> successors = new Dictionary<string, List<string>>();
        private Dictionary<string, TaskRelationship> relationships = new Dictionary<string, TaskRelationship>();
        private Dictionary<string, double> lags = new Dictionary<string, double>();
        private double dayDuration;

        /// <summary>
        /// Predecessor UniqueIDs by task UniqueID
        /// </summary>
        public Dictionary<string, List<string>> Predecessors { get { return predecessors; } }

        /// <summary>
        /// Successor UniqueIDs by task UniqueID
        /// </summary>
        public Dictionary<string, List<string>> Successors { get { return successors; } }

        /// <param name="dayDuration">hours in a working day</param>
        public TaskDependencyHelper(List<IBelrovelTask> tasks, double dayDuration)
        {
            this.dayDuration = dayDuration;
            Dictionary<string, IBelrovelTask> byId = new Dictionary<string, IBelrovelTask>();
            Dictionary<string, IBelrovelTask> externalById = new Dictionary<string, IBelrovelTask>();
            foreach (IBelrovelTask task in tasks)
            {
                if (task != null && task.ID != null)
                {
                    Dictionary<string, IBelrovelTask> target = task.ExternalTask ? externalById : byId;
                    if (!target.ContainsKey(task.ID))
                    {
                        target.Add(task.ID, task);
                    }
                }
            }

            foreach (IBelrovelTask task in tasks)
            {
                if (task == null || string.IsNullOrEmpty(task.Predecessors))
                {
                    continue;
                }
                foreach (string entry in task.Predecessors.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string text = entry.Trim();
                    Dictionary<string, IBelrovelTask> lookup = byId;
                    int extLinkChar = text.LastIndexOf('\\');
                    if (extLinkChar != -1)
                    {
                        text = text.Substring(extLinkChar + 1);
                        lookup = externalById;
                    }

                    int pos = 0;
                    while (pos < text.Length && char.IsDigit(text[pos]))
                    {
                        pos++;
                    }
                    IBelrovelTask pred;
                    if (pos == 0 || !lookup.TryGetValue(text.Substring(0, pos), out pred))
                    {
                        continue;
                    }

                    TaskRelationship relationship = TaskRelationship.Finish_To_Start;
                    string rest = text.Substring(pos).Trim();
                    if (rest.Length >= 2)
                    {
                        switch (rest.Substring(0, 2).ToUpper())
                        {
                            case "SS":
                                relationship = TaskRelationship.Start_To_Start;
                                rest = rest.Substring(2);
                                break;
                            case "FF":
                                relationship = TaskRelationship.Finish_To_Finish;
                                rest = rest.Substring(2);
                                break;
                            case "SF":
                                relationship = TaskRelationship.Start_To_Finish;
                                rest = rest.Substring(2);
                                break;
                            case "FS":
                                rest = rest.Substring(2);
                                break;
                        }
                    }

                    AddLink(pred.UniqueID, task.UniqueID, relationship, ParseLag(rest.Trim(), pred.Duration));
                }
            }
        }

        public TaskRelationship getTaskRelationship(string predecessorUniqueId, string successorUniqueId)
        {
            TaskRelationship relationship;
            if (relationships.TryGetValue(predecessorUniqueId + "\n" + successorUniqueId, out relationship))
            {
                return relationship;
            }
            return TaskRelationship.Finish_To_Start;
        }

        /// <summary>
        /// The lag of a link in minutes, negative for a lead
        /// </summary>
        public double getTaskLag(string predecessorUniqueId, string successorUniqueId)
        {
            double lag;
            lags.TryGetValue(predecessorUniqueId + "\n" + successorUniqueId, out lag);
            return lag;
        }

        private void AddLink(string pred, string succ, TaskRelationship relationship, double lag)
        {
            if (!predecessors.ContainsKey(succ))
            {
                predecessors.Add(succ, new List<string>());
            }
            if (!successors.ContainsKey(pred))
            {
                successors.Add(pred, new List<string>());
            }
            predecessors[succ].Add(pred);
            successors[pred].Add(succ);
            relationships[pred + "\n" + succ] = relationship;
            lags[pred + "\n" + succ] = lag;
        }

        /// <summary>
        /// "+2 days", "-4h", "+1.5 wks", "+50%" (of the predecessor's duration) to minutes
        /// </summary>
        private double ParseLag(string text, double predecessorDuration)
        {
            if (text.Length == 0)
            {
                return 0;
            }
            int pos = 1;
            while (pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == '.'))
            {
                pos++;
            }
            double value;
            if (!double.TryParse(text.Substring(0, pos).Replace("+", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return 0;
            }
            string unit = text.Substring(pos).Trim().ToLower();
            bool elapsed = unit.StartsWith("e");
            if (elapsed)
            {
                unit = unit.Substring(1);
            }
            double day = elapsed ? 24 * 60 : dayDuration * 60;

            if (unit.StartsWith("%"))
            {
                return predecessorDuration * value / 100;
            }
            if (unit.StartsWith("mo"))
            {
                return value * day * (elapsed ? 30 : 20);
            }
            if (unit.StartsWith("m"))
            {
                return value;
            }
            if (unit.StartsWith("h"))
            {
                return value * 60;
            }
            if (unit.StartsWith("w"))
            {
                return value * day * (elapsed ? 7 : 5);
            }
            return value * day;
        }
    }
}
