/*
 * calculate opens the configured file if there is one and reads the status date. It then collects
 * the Level of Effort task IDs through a Project filter and chooses the tasks to assess.
 * assessTask goes through each of them, adding to the counters and to the per-metric dictionaries
 * keyed by unique ID. Those results become percentage scores, and calculateCPLI works from the
 * latest finishing task. The counters and dictionaries are never cleared, so each assessment needs
 * a new DCMATool. Progress goes to the optional worker from 5 to 95, and problems are added to
 * Messages.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using MSProject = Microsoft.Office.Interop.MSProject;

using pculib;
using SPAInternal;
using SPACommon.Metrics;

namespace SPA.Tools.dcma
{
    /// <summary>
    /// The DCMA 14 point assessment of the active project. The tasks assessed are the non-summary, non-subproject,
    /// non-LOE, non-milestone tasks (within the detail planning period when one is set); most metrics count their
    /// incomplete tasks, the link metrics count the predecessor links of the incomplete tasks.
    /// </summary>
    public class DCMATool
    {
        /// <summary>
        /// The threshold for high float and high duration in working days. It is compared in
        /// minutes, so with 8 hours a day it is 44 × 480 = 21120 minutes.
        /// </summary>
        private const double highDays = 44.0;

        private MSProject._MSProject app;
        private DCMASettings settings;
        private BackgroundWorker worker;
        private List<string> messages = new List<string>();
        /// <summary>
        /// Keyed by "FS", "FF", "SS" or "SF", with a count of predecessor links for each type.
        /// </summary>
        private Dictionary<string, int> linksByType = new Dictionary<string, int>();
        private Dictionary<string, int> countByConstraint = new Dictionary<string, int>();
        private int totalTasks;
        private int completeTasks;
        private int incompleteTasks;
        private int baselineTasks;
        private int totalLinks;
        private int totalLeads;
        private int totalLags;
        /// <summary>
        /// Set from HoursPerDay × 60 in calculate before any task is assessed. It turns day
        /// thresholds into the minute values that Project returns.
        /// </summary>
        private double minutesPerDay;

        public DCMATool(MSProject._MSProject app, DCMASettings settings, BackgroundWorker worker)
        {
            this.app = app;
            this.settings = settings;
            this.worker = worker;
        }

        public List<string> Messages
        {
            get { return messages; }
        }

        /// <summary>
        /// These dictionaries are keyed by unique ID, so a task that matches through several links
        /// is listed once.
        /// </summary>
        public Dictionary<int, MSProject.Task> MissingLogicTasks { get; } = new Dictionary<int, MSProject.Task>();
        public Dictionary<int, MSProject.Task> HaveLeadTasks { get; } = new Dictionary<int, MSProject.Task>();
        public Dictionary<int, MSProject.Task> HaveLagTasks { get; } = new Dictionary<int, MSProject.Task>();
        public Dictionary<int, MSProject.Task> RelTypeTasks { get; } = new Dictionary<int, MSProject.Task>();
        public Dictionary<int, MSProject.Task> HardConstraintTasks { get; } = new Dictionary<int, MSProject.Task>();
        public Dictionary<int, MSProject.Task> HighFloatTasks { get; } = new Dictionary<int, MSProject.Task>();
        public Dictionary<int, MSProject.Task> NegativeFloatTasks { get; } = new Dictionary<int, MSProject.Task>();
        public Dictionary<int, MSProject.Task> HighDurationTasks { get; } = new Dictionary<int, MSProject.Task>();
        public Dictionary<int, MSProject.Task> InvalidForecastDatesTasks { get; } = new Dictionary<int, MSProject.Task>();
        public Dictionary<int, MSProject.Task> InvalidActualDatesTasks { get; } = new Dictionary<int, MSProject.Task>();
        public Dictionary<int, MSProject.Task> NoAssignedResourcesTasks { get; } = new Dictionary<int, MSProject.Task>();
        public Dictionary<int, MSProject.Task> MissedTasks { get; } = new Dictionary<int, MSProject.Task>();
        /// <summary>
        /// Tasks baselined to finish by the status date that are not complete
        /// </summary>
        public Dictionary<int, MSProject.Task> TraditionalBEITasks { get; } = new Dictionary<int, MSProject.Task>();
        /// <summary>
        /// TraditionalBEITasks and the tasks without a baseline finish
        /// </summary>
        public Dictionary<int, MSProject.Task> RevisedBEITasks { get; } = new Dictionary<int, MSProject.Task>();

        // percentages of the incomplete tasks, of the links (leads, lags, types), of all tasks (actual dates)
        // and of the tasks baselined to finish by the status date (missed tasks)
        public Single MissingLogicScore { get; private set; }
        public Single HaveLeadScore { get; private set; }
        public Single HaveLagScore { get; private set; }
        public Single FSScore { get; private set; }
        public Single FFSSScore { get; private set; }
        public Single SFScore { get; private set; }
        public Single HardConstraintScore { get; private set; }
        public Single HighFloatScore { get; private set; }
        public Single NegativeFloatScore { get; private set; }
        public Single HighDurationScore { get; private set; }
        public Single InvalidForecastDatesScore { get; private set; }
        public Single InvalidActualDatesScore { get; private set; }
        public Single NoAssignedResourcesScore { get; private set; }
        public Single MissedTasksScore { get; private set; }
        /// <summary>
        /// complete tasks / tasks baselined to finish by the status date
        /// </summary>
        public Single TraditionalBEIScore { get; private set; }
        /// <summary>
        /// complete tasks / (tasks baselined to finish by the status date + tasks without a baseline finish)
        /// </summary>
        public Single RevisedBEIScore { get; private set; }

        public DateTime LatestFinish { get; private set; }
        public MSProject.Task LatestFinishTask { get; private set; }
        /// <summary>
        /// working minutes from the status date to the latest finish
        /// </summary>
        public Single CpliLength { get; private set; }
        public Single CpliLengthInDays { get; private set; }
        public Single CpliFloatInDays { get; private set; }
        /// <summary>
        /// (length + total float of the latest finishing task) / length; -1 when it cannot be calculated
        /// </summary>
        public Single CpliScore { get; private set; }
        public string CPLIErrorText { get; private set; }

        public int messageCount()
        {
            return messages.Count;
        }

        public int numTotalTasks()
        {
            return totalTasks;
        }

        public int numCompleteTasks()
        {
            return completeTasks;
        }

        public int numIncompleteTasks()
        {
            return incompleteTasks;
        }

        public int numBaselineTasks()
        {
            return baselineTasks;
        }

        public int numTotalLinks()
        {
            return totalLinks;
        }

        public int numTotalLeads()
        {
            return totalLeads;
        }

        public int numTotalLags()
        {
            return totalLags;
        }

        /// <summary>
        /// "FS", "FF", "SS" or "SF"
        /// </summary>
        public int getLinksByType(string linkType)
        {
            // A type that never occurred gives 0 rather than throwing.
            return linksByType.ContainsKey(linkType) ? linksByType[linkType] : 0;
        }

        /// <summary>
        /// "MSO", "MFO", "SNLT" or "FNLT"
        /// </summary>
        public int getCountByConstraint(string constraint)
        {
            return countByConstraint.ContainsKey(constraint) ? countByConstraint[constraint] : 0;
        }

        public bool calculate()
        {
            if (app == null)
            {
                // Without an application passed in, the shared Project instance is used.
                app = new PCUtil().LaunchProject();
            }
            if (!string.IsNullOrEmpty(settings.ProjectFileName))
            {
                // If the file cannot be opened, its error text is added to Messages and nothing is
                // computed.
                string error = ProjectUtils.TryOpenFile(app, settings.ProjectFileName, false);
                if (!string.IsNullOrEmpty(error))
                {
                    messages.Add(error);
                    return false;
                }
            }

            MSProject.Project project = app.ActiveProject;
            minutesPerDay = Convert.ToDouble(project.HoursPerDay) * 60.0;
            DateTime statusDate = DateTime.Today;
            // An unset status date reads as "NA". In that case today's date is used and a message
            // records it.
            if (project.StatusDate != null && project.StatusDate.ToString() != "NA")
            {
                statusDate = Convert.ToDateTime(project.StatusDate);
            }
            else
            {
                messages.Add("The project has no status date; today's date was used.");
            }

            HashSet<int> loeTasks = new HashSet<int>();
            // This returns false only when the LOE filter could not be defined or applied, and its
            // message has already been added.
            if (!findLOETasks(loeTasks))
            {
                return false;
            }

            DateTime periodEnd = DateTime.MaxValue;
            // Six months are added with AddMonths, which stops at the end of a shorter month, so
            // 31 August gives the last day of February. Any other choice leaves MaxValue, which
            // excludes no task.
            if (settings.PlanningPeriod == DetailPlanningPeriod.SixMonthsFromStatus)
            {
                periodEnd = statusDate.AddMonths(6);
            }
            else if (settings.PlanningPeriod == DetailPlanningPeriod.CustomDateRange)
            {
                periodEnd = settings.DetailPeriodEndDate;
            }

            List<MSProject.Task> tasks = new List<MSProject.Task>();
            int outsidePeriod = 0;
            foreach (MSProject.Task task in project.Tasks)
            {
                // Summary tasks, milestones, tasks with a Subproject value and LOE tasks are all
                // left out before any metric is counted.
                if (task == null || Convert.ToBoolean(task.Summary) || Convert.ToBoolean(task.Milestone) || task.Subproject.Length > 0 || loeTasks.Contains(task.UniqueID))
                {
                    continue;
                }
                // Only a start strictly after the period end leaves a task out. A task starting on
                // the end date is kept.
                if (Convert.ToDateTime(task.Start) > periodEnd)
                {
                    outsidePeriod++;
                    continue;
                }
                tasks.Add(task);
            }
            if (loeTasks.Count > 0)
            {
                messages.Add(loeTasks.Count + " Level of Effort task(s) left out.");
            }
            if (outsidePeriod > 0)
            {
                messages.Add(outsidePeriod + " task(s) starting after the detail planning period (" + periodEnd.ToShortDateString() + ") left out.");
            }
            // Stopping here also guarantees that calculateCPLI gets a non-empty list for its
            // tasks[0].
            if (tasks.Count == 0)
            {
                messages.Add("No tasks found to analyze.");
                return false;
            }

            int noBaseline = 0;
            int done = 0;
            foreach (MSProject.Task task in tasks)
            {
                if (worker != null && worker.CancellationPending)
                {
                    // A cancelled run returns false with the counts only partly filled.
                    return false;
                }
                assessTask(task, statusDate, ref noBaseline);
                done++;
                if (worker != null && worker.WorkerReportsProgress)
                {
                    // Integer division spreads progress from 5 to 95. With 3 tasks it reports 35,
                    // 65 and 95.
                    worker.ReportProgress(5 + 90 * done / tasks.Count);
                }
            }

            // The denominators are incomplete tasks for most scores, and predecessor links for the
            // lead, lag and link-type scores. Actual dates use all assessed tasks, and missed
            // tasks use the tasks baselined to finish by the status date.
            MissingLogicScore = percent(MissingLogicTasks.Count, incompleteTasks);
            HaveLeadScore = percent(totalLeads, totalLinks);
            HaveLagScore = percent(totalLags, totalLinks);
            FSScore = percent(getLinksByType("FS"), totalLinks);
            FFSSScore = percent(getLinksByType("FF") + getLinksByType("SS"), totalLinks);
            SFScore = percent(getLinksByType("SF"), totalLinks);
            HardConstraintScore = percent(HardConstraintTasks.Count, incompleteTasks);
            HighFloatScore = percent(HighFloatTasks.Count, incompleteTasks);
            NegativeFloatScore = percent(NegativeFloatTasks.Count, incompleteTasks);
            HighDurationScore = percent(HighDurationTasks.Count, incompleteTasks);
            InvalidForecastDatesScore = percent(InvalidForecastDatesTasks.Count, incompleteTasks);
            InvalidActualDatesScore = percent(InvalidActualDatesTasks.Count, totalTasks);
            NoAssignedResourcesScore = percent(NoAssignedResourcesTasks.Count, incompleteTasks);
            MissedTasksScore = percent(MissedTasks.Count, baselineTasks);
            // The result is a ratio, not a percentage. For example, 8 complete of 10 baselined
            // gives 80, then 0.8. Every complete assessed task counts in the numerator, including
            // tasks baselined later.
            TraditionalBEIScore = percent(completeTasks, baselineTasks) / 100.0f;
            // Tasks without a baseline finish enlarge the denominator. For example, 8 / (10 + 2) ≈
            // 0.67.
            RevisedBEIScore = percent(completeTasks, baselineTasks + noBaseline) / 100.0f;

            calculateCPLI(tasks, statusDate);
            return true;
        }

        // the LOE tasks are those a filter shows: the chosen filter, or one testing the flag field or the text field
        private bool findLOETasks(HashSet<int> loeTasks)
        {
            // With the Filter mapping, the user's own filter is applied by its name.
            string filterName = settings.LOEFilterName;
            string error = "";
            switch (settings.LOEMappingRelationship)
            {
                case MappingRelationship.FlagField:
                case MappingRelationship.TextField:
                    filterName = "SPA: Level of Effort";
                    // Flag fields are tested against "Yes", and text fields against the value set
                    // in the settings.
                    string value = (settings.LOEMappingRelationship == MappingRelationship.FlagField) ? "Yes" : settings.LOEFieldValue;
                    // The filter with this fixed name is created or overwritten on each run, so it
                    // always holds the current field and value.
                    error = ProjectUtils.TryFilterEdit(app, filterName, true, true, true, false, "", settings.LOEFieldName, "", "equals", value, "And", false, false);
                    break;
                case MappingRelationship.Filter:
                    break;
                default:
                    // With no mapping, there are no LOE tasks and no filter is touched.
                    return true;
            }
            if (string.IsNullOrEmpty(error))
            {
                error = ProjectUtils.TryFilterApply(app, filterName, false, "", "");
            }
            if (!string.IsNullOrEmpty(error))
            {
                messages.Add(error);
                return false;
            }
            // Selecting all while the filter is applied picks only the tasks that the filter
            // shows, and these become the LOE set.
            app.SelectAll();
            foreach (MSProject.Task task in app.ActiveSelection.Tasks)
            {
                if (task != null)
                {
                    loeTasks.Add(task.UniqueID);
                }
            }
            // Restores the unfiltered view. An error from this call is ignored.
            ProjectUtils.TryApplyAllTasksFilter(app);
            return true;
        }

        private void assessTask(MSProject.Task task, DateTime statusDate, ref int noBaseline)
        {
            totalTasks++;
            int uid = task.UniqueID;
            DateTime start = Convert.ToDateTime(task.Start);
            DateTime finish = Convert.ToDateTime(task.Finish);
            bool complete = Convert.ToInt32(task.PercentComplete) == 100;

            // Actual dates after the status date are invalid. isDate skips fields that are not
            // set.
            if (isDate(task.ActualStart) && Convert.ToDateTime(task.ActualStart) > statusDate
                || isDate(task.ActualFinish) && Convert.ToDateTime(task.ActualFinish) > statusDate)
            {
                InvalidActualDatesTasks[uid] = task;
            }

            if (isDate(task.BaselineFinish))
            {
                DateTime baselineFinish = Convert.ToDateTime(task.BaselineFinish);
                // A baseline finish on the status date counts as due.
                if (baselineFinish <= statusDate)
                {
                    baselineTasks++;
                    if (!complete)
                    {
                        TraditionalBEITasks[uid] = task;
                        RevisedBEITasks[uid] = task;
                    }
                    // A task is missed when its current finish is later than its baseline finish,
                    // whether or not it is complete.
                    if (finish > baselineFinish)
                    {
                        MissedTasks[uid] = task;
                    }
                }
            }
            else
            {
                // Tasks without a baseline finish count only toward the revised BEI.
                noBaseline++;
                RevisedBEITasks[uid] = task;
            }

            // Complete tasks stop here and count only toward the actual-date and baseline metrics.
            if (complete)
            {
                completeTasks++;
                return;
            }
            incompleteTasks++;

            bool hasPredecessor = false;
            bool hasSuccessor = false;
            // A task's dependencies include links in both directions. Only links into this task
            // are counted, so each link between two assessed incomplete tasks is counted once, at
            // its successor.
            foreach (MSProject.TaskDependency link in task.TaskDependencies)
            {
                if (link.To.UniqueID != uid)
                {
                    hasSuccessor = true;
                    continue;
                }
                hasPredecessor = true;
                totalLinks++;
                // Any type other than FF, SS or SF is counted as FS.
                string linkType = link.Type == MSProject.PjTaskLinkType.pjFinishToFinish ? "FF"
                    : link.Type == MSProject.PjTaskLinkType.pjStartToStart ? "SS"
                    : link.Type == MSProject.PjTaskLinkType.pjStartToFinish ? "SF" : "FS";
                addCount(linksByType, linkType);
                if (linkType != "FS")
                {
                    RelTypeTasks[uid] = task;
                }
                double lag = Convert.ToDouble(link.Lag);
                // A negative lag is a lead and a positive lag is a lag. A zero lag counts as
                // neither.
                if (lag < 0)
                {
                    totalLeads++;
                    HaveLeadTasks[uid] = task;
                }
                else if (lag > 0)
                {
                    totalLags++;
                    HaveLagTasks[uid] = task;
                }
            }
            // A task with no predecessor or no successor link of any kind counts as missing logic.
            if (!hasPredecessor || !hasSuccessor)
            {
                MissingLogicTasks[uid] = task;
            }

            string constraint = null;
            // The constraint arrives as object, so it is converted to int and then cast to the
            // enum. Only the four constraints below count as hard.
            switch ((MSProject.PjConstraint)Convert.ToInt32(task.ConstraintType))
            {
                case MSProject.PjConstraint.pjMSO:
                    constraint = "MSO";
                    break;
                case MSProject.PjConstraint.pjMFO:
                    constraint = "MFO";
                    break;
                case MSProject.PjConstraint.pjSNLT:
                    constraint = "SNLT";
                    break;
                case MSProject.PjConstraint.pjFNLT:
                    constraint = "FNLT";
                    break;
            }
            if (constraint != null)
            {
                addCount(countByConstraint, constraint);
                HardConstraintTasks[uid] = task;
            }

            double totalSlack = Convert.ToDouble(task.TotalSlack);
            // High float is tested first, so a task can count as high float or as negative float,
            // but not both.
            if (totalSlack > highDays * minutesPerDay)
            {
                HighFloatTasks[uid] = task;
            }
            else if (totalSlack < 0)
            {
                NegativeFloatTasks[uid] = task;
            }

            double duration = Convert.ToDouble(task.Duration);
            if (duration > highDays * minutesPerDay)
            {
                HighDurationTasks[uid] = task;
            }
            // Only tasks of at least one working day are checked, so a task shorter than a day
            // without resources is not flagged.
            if (duration >= minutesPerDay && string.IsNullOrEmpty(task.ResourceNames))
            {
                NoAssignedResourcesTasks[uid] = task;
            }

            // not started yet and forecast to start, or forecast to finish, before the status date
            if (!isDate(task.ActualStart) && start < statusDate || finish < statusDate)
            {
                InvalidForecastDatesTasks[uid] = task;
            }
        }

        // the DCMA dummy task: from the status date to the latest finish, its float that of the latest finishing task
        private void calculateCPLI(List<MSProject.Task> tasks, DateTime statusDate)
        {
            // Safe because calculate returns before this call when the list is empty.
            LatestFinishTask = tasks[0];
            foreach (MSProject.Task task in tasks)
            {
                // The test is strictly later, so among tasks that tie the first one found is kept.
                if (Convert.ToDateTime(task.Finish) > Convert.ToDateTime(LatestFinishTask.Finish))
                {
                    LatestFinishTask = task;
                }
            }
            LatestFinish = Convert.ToDateTime(LatestFinishTask.Finish);

            double length = 0;
            if (LatestFinish > statusDate)
            {
                // DateDifference gives the working minutes between the two dates. With no later
                // finish, the length stays 0.
                length = Convert.ToDouble(app.DateDifference(statusDate, LatestFinish, Type.Missing));
            }
            double totalFloat = Convert.ToDouble(LatestFinishTask.TotalSlack);
            CpliLength = (Single)length;
            CpliLengthInDays = (Single)(length / minutesPerDay);
            CpliFloatInDays = (Single)(totalFloat / minutesPerDay);
            if (length > 0)
            {
                // For example, a length of 4800 minutes with a float of -480 gives (4800 - 480) /
                // 4800 = 0.9.
                CpliScore = (Single)((length + totalFloat) / length);
            }
            else
            {
                // -1 marks a CPLI that cannot be calculated, and CPLIErrorText says why.
                CpliScore = -1;
                CPLIErrorText = "The latest finish date (" + LatestFinish.ToShortDateString() + ") is not after the status date (" + statusDate.ToShortDateString() + ").";
            }
        }

        private static bool isDate(object value)
        {
            // Unset Project dates are not DateTime values, so this tests whether the date is set.
            return value is DateTime;
        }

        private static void addCount(Dictionary<string, int> counts, string key)
        {
            // The first occurrence of a key stores 1, and each later one adds 1.
            counts[key] = counts.ContainsKey(key) ? counts[key] + 1 : 1;
        }

        private static Single percent(int count, int total)
        {
            // A zero total gives 0 rather than a division by zero.
            return (total == 0) ? 0.0f : (Single)(100.0 * count / total);
        }
    }
}
