/*
 * Builds predecessor and successor maps keyed by task UniqueID, plus each link's type. A first
 * pass indexes local and external tasks by display ID in separate maps. A second pass parses each
 * task's Predecessors text and resolves each entry in the matching map. Once built, lookups read
 * only these maps, not the task list.
 */
using System;
using System.Collections.Generic;
using SPACommon;

namespace SPACriteria
{
    /// <summary>
    /// Reads the links between tasks from each task's Predecessors text as Microsoft Project writes it:
    /// comma separated predecessor IDs, each with an optional link type (FS, SS, FF, SF) and lag ("+2 days"),
    /// an external link written as the other project's path, '\' and the task's ID.
    /// </summary>
    public class TaskDependencyHelper
    {
        /// <summary>
        /// Keyed by successor. A predecessor repeated in the text is appended twice.
        /// </summary>
        private Dictionary<string, List<string>> predecessors = new Dictionary<string, List<string>>();
        private Dictionary<string, List<string>> successors = new Dictionary<string, List<string>>();
        /// <summary>
        /// Keyed by predecessor UniqueID, a newline, then successor UniqueID. A repeated pair keeps
        /// the last type parsed.
        /// </summary>
        private Dictionary<string, TaskRelationship> relationships = new Dictionary<string, TaskRelationship>();

        /// <summary>
        /// Predecessor UniqueIDs by task UniqueID
        /// </summary>
        public Dictionary<string, List<string>> Predecessors { get { return predecessors; } }

        /// <summary>
        /// Successor UniqueIDs by task UniqueID
        /// </summary>
        public Dictionary<string, List<string>> Successors { get { return successors; } }

        /// <param name="dayDuration">hours in a working day (lags are not read)</param>
        public TaskDependencyHelper(List<IBelrovelTask> tasks, double dayDuration)
        {
            // When two tasks share a display ID, the first one indexed wins.
            Dictionary<string, IBelrovelTask> byId = new Dictionary<string, IBelrovelTask>();
            Dictionary<string, IBelrovelTask> externalById = new Dictionary<string, IBelrovelTask>();
            foreach (IBelrovelTask task in tasks)
            {
                if (task != null && task.ID != null)
                {
                    // Keeping two indexes means an ID after '\' is looked up only among external
                    // tasks, and a plain ID only among local ones.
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
                // For example, "3FS+2 days,5SS" splits into "3FS+2 days" and "5SS".
                foreach (string entry in task.Predecessors.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string text = entry.Trim();
                    Dictionary<string, IBelrovelTask> lookup = byId;
                    // Everything up to the last backslash is the other project's path. For
                    // example, "C:\Plans\b.mpp\12FF" leaves "12FF", which is looked up among
                    // external tasks.
                    int extLinkChar = text.LastIndexOf('\\');
                    if (extLinkChar != -1)
                    {
                        text = text.Substring(extLinkChar + 1);
                        lookup = externalById;
                    }

                    // The leading run of digits is the ID. For "12FF", pos ends at 2, giving ID
                    // "12" and type text "FF".
                    int pos = 0;
                    while (pos < text.Length && char.IsDigit(text[pos]))
                    {
                        pos++;
                    }
                    IBelrovelTask pred;
                    // An entry with no leading digits, or with an ID not in the index, is dropped
                    // without error.
                    if (pos == 0 || !lookup.TryGetValue(text.Substring(0, pos), out pred))
                    {
                        continue;
                    }

                    // No type text, or "FS", gives Finish_To_Start. Only the prefix is checked, so
                    // "SS+2 days" is Start_To_Start and its lag is ignored.
                    TaskRelationship relationship = TaskRelationship.Finish_To_Start;
                    string type = text.Substring(pos).Trim().ToUpper();
                    if (type.StartsWith("SS"))
                    {
                        relationship = TaskRelationship.Start_To_Start;
                    }
                    else if (type.StartsWith("FF"))
                    {
                        relationship = TaskRelationship.Finish_To_Finish;
                    }
                    else if (type.StartsWith("SF"))
                    {
                        relationship = TaskRelationship.Start_To_Finish;
                    }

                    // The link is stored by UniqueID, not by the display ID used in the text.
                    AddLink(pred.UniqueID, task.UniqueID, relationship);
                }
            }
        }

        /// <summary>
        /// Falls back to Finish_To_Start when no link was parsed for the pair, so the result alone
        /// does not show whether a link exists.
        /// </summary>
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
        /// Creates each list on first use, then records the link in both directions and overwrites
        /// any earlier type for the pair.
        /// </summary>
        private void AddLink(string pred, string succ, TaskRelationship relationship)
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
        }
    }
}
