/*
 * Reads the incomplete non-summary tasks that finish in a date range, then finds the longest
 * chains of linked tasks among them. readTasks fills tasks, keyed by unique ID, and the
 * predecessors of each task within that set. trace calls measure, which memoizes in lengths and
 * counts the longest chain ending at each task and how many chains reach that length. listPaths
 * then walks back along the tied predecessors to list those chains. Every calculatePath call
 * clears all of this state first, and progress and cancellation go through the optional worker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using MSP = Microsoft.Office.Interop.MSProject;

namespace SPA.Tools.criticalpath
{
    /// <summary>
    /// Finds the longest chains of linked incomplete tasks between a start and an end.
    /// A chain's length is the sum of its tasks' durations; paths are lists of task keys (unique IDs), first task first.
    /// </summary>
    public class CriticalPath
    {
        /// <summary>
        /// Progress is reported as processSteps minus the step, so the values 2, 1 and 0 count down
        /// the steps left.
        /// </summary>
        private const int processSteps = 3;
        /// <summary>
        /// Caps the number of paths listed in CriticalPaths. TotalPaths still counts every tied
        /// chain.
        /// </summary>
        private const int maxListedPaths = 1000;

        private MSP.Project project;
        private string applicationFolder;
        private BackgroundWorker worker;
        private Dictionary<string, MSP.Task> tasks = new Dictionary<string, MSP.Task>();
        /// <summary>
        /// For each task key, the keys of tasks in the set that link into it, with no duplicates.
        /// </summary>
        private Dictionary<string, List<string>> predecessors = new Dictionary<string, List<string>>();
        /// <summary>
        /// The longest chain length ending at each key, as a sum of Project Duration values.
        /// </summary>
        private Dictionary<string, double> lengths = new Dictionary<string, double>();
        /// <summary>
        /// The number of chains ending at each key that have its longest length. This is a long
        /// because counts multiply across branches.
        /// </summary>
        private Dictionary<string, long> counts = new Dictionary<string, long>();
        private List<List<string>> criticalPaths = new List<List<string>>();
        private long totalPaths;
        private float longestPathLengthInDays;
        private string calcError = "";

        public CriticalPath(MSP.Project project, string applicationFolder, BackgroundWorker worker)
        {
            this.project = project;
            this.applicationFolder = applicationFolder;
            this.worker = worker;
        }

        public long TotalPaths
        {
            get { return totalPaths; }
        }

        public List<List<string>> CriticalPaths
        {
            get { return criticalPaths; }
        }

        public float LongestPathLengthInDays
        {
            get { return longestPathLengthInDays; }
        }

        public int TotalProcessCount
        {
            get { return processSteps; }
        }

        public string CalcError
        {
            get { return calcError; }
        }

        /// <summary>
        /// Longest paths through the incomplete tasks finishing between start and end
        /// </summary>
        public int calculatePath(DateTime start, DateTime end)
        {
            if (!readTasks(start, end))
            {
                return -1;
            }

            // the paths end at tasks that no task of the range follows
            var ends = new List<string>(tasks.Keys);
            // Removing every key that appears as a predecessor leaves only the tasks that nothing
            // in the set follows. For example, A→B and A→C leave B and C.
            foreach (List<string> preds in predecessors.Values)
            {
                ends.RemoveAll(preds.Contains);
            }
            return trace(ends);
        }

        /// <summary>
        /// Longest paths through the incomplete tasks finishing after start that lead to endTask
        /// </summary>
        public int calculatePath(DateTime start, MSP.Task endTask)
        {
            if (endTask == null)
            {
                calcError = "No end task is selected.";
                return -1;
            }
            // DateTime.MaxValue puts no upper limit on the finish date.
            if (!readTasks(start, DateTime.MaxValue))
            {
                return -1;
            }
            // The chosen task must be in the set read, or there is no chain to trace into it.
            if (!tasks.ContainsKey(endTask.UniqueID.ToString()))
            {
                calcError = "The selected task \"" + endTask.Name + "\" is complete, a summary task or finishes before the start.";
                return -1;
            }
            return trace(new List<string> { endTask.UniqueID.ToString() });
        }

        public List<MSP.Task> taskListFromPath(List<string> path)
        {
            var list = new List<MSP.Task>();
            foreach (string key in path)
            {
                // Keys that are not in the current set are skipped, so a path kept from an earlier
                // run can come back shorter.
                if (tasks.ContainsKey(key))
                {
                    list.Add(tasks[key]);
                }
            }
            return list;
        }

        private bool readTasks(DateTime start, DateTime end)
        {
            tasks.Clear();
            predecessors.Clear();
            lengths.Clear();
            counts.Clear();
            criticalPaths.Clear();
            totalPaths = 0;
            longestPathLengthInDays = 0;
            calcError = "";

            foreach (MSP.Task task in project.Tasks)
            {
                // Task fields come back as object from the COM interface, so Convert is needed.
                // Summary tasks and tasks at 100% are skipped.
                if (task == null || Convert.ToBoolean(task.Summary) || Convert.ToInt32(task.PercentComplete) == 100)
                {
                    continue;
                }
                DateTime finish = Convert.ToDateTime(task.Finish);
                // Both bounds are inclusive, so a task finishing exactly on the start or the end
                // date is kept.
                if (finish >= start && finish <= end)
                {
                    tasks.Add(task.UniqueID.ToString(), task);
                }
            }
            if (tasks.Count == 0)
            {
                calcError = "No incomplete tasks finish between the start and the end.";
                return false;
            }
            if (cancelled("Read " + tasks.Count + " incomplete tasks.", 1))
            {
                return false;
            }

            foreach (KeyValuePair<string, MSP.Task> item in tasks)
            {
                var preds = new List<string>();
                foreach (MSP.TaskDependency link in item.Value.TaskDependencies)
                {
                    string from = link.From.UniqueID.ToString();
                    // TaskDependencies lists links in both directions. Only links that point into
                    // this task and come from a task in the set count, so each chain starts inside
                    // the range.
                    if (link.To.UniqueID == item.Value.UniqueID && tasks.ContainsKey(from) && !preds.Contains(from))
                    {
                        preds.Add(from);
                    }
                }
                predecessors.Add(item.Key, preds);
            }
            return !cancelled("Read the links between the tasks.", 2);
        }

        private int trace(List<string> ends)
        {
            // Starting at -1 lets any measured length, which is 0 or more, become the longest.
            double longest = -1;
            foreach (string key in ends)
            {
                if (!measure(key, new HashSet<string>()))
                {
                    return -1;
                }
                longest = Math.Max(longest, lengths[key]);
            }

            // Keeps only the ends that tie the longest length. The comparison is exact because
            // both sides are the same stored values.
            ends.RemoveAll(key => lengths[key] != longest);
            foreach (string key in ends)
            {
                // The counts of the tied ends add up. For example, ends with 3 and 2 longest
                // chains give 5 paths.
                totalPaths += counts[key];
                listPaths(key, new List<string>());
            }
            // The length is divided by minutes per working day. For example, 4800 with HoursPerDay
            // 8 gives 4800 / 480 = 10 days.
            longestPathLengthInDays = (float)(longest / (Convert.ToDouble(project.HoursPerDay) * 60.0));

            cancelled("Longest path: " + longestPathLengthInDays.ToString("f2") + " days.", 3);
            // The count is capped at int.MaxValue so the cast to int cannot overflow.
            return (int)Math.Min(totalPaths, int.MaxValue);
        }

        // longest chain ending at the task and how many chains have that length
        private bool measure(string key, HashSet<string> visiting)
        {
            // A key that was already measured returns at once, so shared predecessors are computed
            // once.
            if (lengths.ContainsKey(key))
            {
                return true;
            }
            // A key that is already on the current recursion path means the links loop back onto
            // it.
            if (!visiting.Add(key))
            {
                calcError = "The links form a loop at task \"" + tasks[key].Name + "\".";
                return false;
            }

            double best = -1;
            // Starting the count at 1 means a task with no predecessors counts as one chain of
            // itself.
            long count = 1;
            foreach (string pred in predecessors[key])
            {
                if (!measure(pred, visiting))
                {
                    return false;
                }
                if (lengths[pred] > best)
                {
                    best = lengths[pred];
                    count = counts[pred];
                }
                else if (lengths[pred] == best)
                {
                    // Ties add up. For example, predecessors of length 10 with 2 chains and of
                    // length 10 with 1 chain give 3 chains.
                    count += counts[pred];
                }
            }
            // The key is taken off the recursion path before its result is stored, so later
            // branches that reach it hit the stored result and are not taken as a loop.
            visiting.Remove(key);
            // Math.Max turns the -1 of a task with no predecessors into 0, so its length is its
            // own duration.
            lengths.Add(key, Math.Max(best, 0) + Convert.ToDouble(tasks[key].Duration));
            counts.Add(key, count);
            return true;
        }

        private void listPaths(string key, List<string> tail)
        {
            // Once 1000 paths are listed, the remaining branches are not walked.
            if (criticalPaths.Count >= maxListedPaths)
            {
                return;
            }
            // The tail is copied so that sibling branches do not share one list.
            var path = new List<string>(tail);
            path.Insert(0, key);
            // This is the length of the best chain before this task. Predecessors whose length
            // equals it lie on a longest chain.
            double before = lengths[key] - Convert.ToDouble(tasks[key].Duration);
            bool extended = false;
            foreach (string pred in predecessors[key])
            {
                if (lengths[pred] == before)
                {
                    extended = true;
                    listPaths(pred, path);
                }
            }
            // When no predecessor continues the chain, the path has reached its first task and is
            // stored first task first.
            if (!extended)
            {
                criticalPaths.Add(path);
            }
        }

        private bool cancelled(string message, int step)
        {
            // Without a worker there is no cancellation and no progress.
            if (worker == null)
            {
                return false;
            }
            if (worker.CancellationPending)
            {
                calcError = "Cancelled.";
                return true;
            }
            if (worker.WorkerReportsProgress)
            {
                // ReportProgress throws when the worker does not report progress, so this check is
                // needed.
                worker.ReportProgress(processSteps - step, message);
            }
            return false;
        }
    }
}
