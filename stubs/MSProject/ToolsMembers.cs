// Stands in for the parts of Microsoft Project's automation interface (Microsoft.Office.Interop.MSProject) that the
// Longest Path and 14 Point Assessment tools read: a task's links (TaskDependencies: from, to, type, lag in minutes,
// read from the MSPDI PredecessorLink elements), the constraint and link type codes, and DateDifference
// (working minutes between two dates on the standard calendar: Monday to Friday, 8:00-12:00 and 13:00-17:00).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Office.Interop.MSProject
{
    public enum PjTaskLinkType
    {
        pjFinishToFinish = 0,
        pjFinishToStart = 1,
        pjStartToFinish = 2,
        pjStartToStart = 3
    }

    public enum PjConstraint
    {
        pjASAP = 0,
        pjALAP = 1,
        pjMSO = 2,
        pjMFO = 3,
        pjSNET = 4,
        pjSNLT = 5,
        pjFNET = 6,
        pjFNLT = 7
    }

    public partial class _MSProject
    {
        /// <summary>
        /// The Calendar argument is ignored in this stub, so every Monday to Friday counts, with no
        /// holidays or other exceptions. Project instead counts working time on the calendar
        /// passed, or on the project's calendar when none is given.
        /// </summary>
        public int DateDifference(object StartDate, object FinishDate, object Calendar)
        {
            DateTime start = Convert.ToDateTime(StartDate);
            DateTime finish = Convert.ToDateTime(FinishDate);
            if (finish < start)
            {
                return -DateDifference(finish, start, Calendar);
            }
            double minutes = 0;
            for (DateTime day = start.Date; day < finish; day = day.AddDays(1))
            {
                if (day.DayOfWeek != DayOfWeek.Saturday && day.DayOfWeek != DayOfWeek.Sunday)
                {
                    minutes += Overlap(start, finish, day.AddHours(8), day.AddHours(12)) + Overlap(start, finish, day.AddHours(13), day.AddHours(17));
                }
            }
            return (int)minutes;
        }

        private static double Overlap(DateTime start, DateTime finish, DateTime from, DateTime to)
        {
            double minutes = ((finish < to ? finish : to) - (start > from ? start : from)).TotalMinutes;
            return minutes > 0 ? minutes : 0;
        }
    }

    public partial class Project
    {
        private List<TaskDependency> links;

        internal List<TaskDependency> Links
        {
            get
            {
                if (links == null)
                {
                    Dictionary<string, Task> byUid = new Dictionary<string, Task>();
                    foreach (Task task in tasks)
                    {
                        byUid[task.UniqueID.ToString()] = task;
                    }
                    links = new List<TaskDependency>();
                    foreach (Task task in tasks)
                    {
                        foreach (XElement link in task.PredecessorLinks)
                        {
                            Task predecessor;
                            if (byUid.TryGetValue(Mspdi.Value(link, "PredecessorUID") ?? "", out predecessor))
                            {
                                links.Add(new TaskDependency(predecessor, task, (PjTaskLinkType)(int)Mspdi.Number(Mspdi.Child(link, "Type"), 1),
                                    Mspdi.Number(Mspdi.Child(link, "LinkLag"), 0) / 10));
                            }
                        }
                    }
                }
                return links;
            }
        }
    }

    public partial class Task
    {
        /// <summary>
        /// The links into the task from its predecessors and out of it to its successors.
        /// </summary>
        public TaskDependencies TaskDependencies
        {
            get { return new TaskDependencies(project.Links.Where(l => l.From == this || l.To == this).ToList()); }
        }

        internal IEnumerable<XElement> PredecessorLinks
        {
            get { return Mspdi.Children(element, "PredecessorLink"); }
        }
    }

    public partial class TaskDependencies : IEnumerable
    {
        private List<TaskDependency> items;

        internal TaskDependencies(List<TaskDependency> items)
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
    }

    public partial class TaskDependency
    {
        internal TaskDependency(Task from, Task to, PjTaskLinkType type, double lag)
        {
            From = from;
            To = to;
            Type = type;
            Lag = lag;
        }

        public Task From { get; private set; }
        public Task To { get; private set; }
        public PjTaskLinkType Type { get; private set; }

        /// <summary>
        /// Lag in minutes; negative for a lead.
        /// </summary>
        public object Lag { get; private set; }
    }
}
