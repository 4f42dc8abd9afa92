/*
 * Copies a task's schedule fields into a serializable snapshot and converts the task's duration to
 * days using a separately supplied day length. ProjectInformation carries only that day length.
 */
using System;

namespace SPACommon
{
    [Serializable]
    public class TaskInformation
    {
        //Task
        public string UniqueIdentifier { get; set; }
        public string TaskId { get; set; }
        public string TaskName { get; set; }
        public double Duration { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime FinishDate { get; set; }
        public string Predecessors { get; set; }
        public string ResourceNames { get; set; }
        public double DayDuration { get; set; }

        /// <summary>
        /// Each value is copied straight from the task, and dayDuration is stored so that
        /// DurationInDays can use it later.
        /// </summary>
        public static TaskInformation FromTask(IBelrovelTask task, double dayDuration)
        {
            TaskInformation info = new TaskInformation();

            info.Duration = task.Duration;
            info.FinishDate = task.Finish;
            info.Predecessors = task.Predecessors;
            info.ResourceNames = task.ResourceNames;
            info.StartDate = task.Start;
            info.TaskId = task.ID;
            info.TaskName = task.Name;
            info.UniqueIdentifier = task.UniqueID;
            info.DayDuration = dayDuration;

            return info;
        }

        /// <summary>
        /// Divides Duration by DayDuration times 60, which treats Duration as minutes and
        /// DayDuration as hours per day: 960 / (8 * 60) gives 2. A DayDuration of zero gives
        /// infinity, or NaN when Duration is also zero.
        /// </summary>
        public double DurationInDays()
        {
            return Duration / (DayDuration * 60);
        }
    }

    public class ProjectInformation
    {
        public double DayDuration { get; set; }
    }
}
