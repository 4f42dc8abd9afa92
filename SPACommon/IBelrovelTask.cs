using System;
using System.Collections.Generic;
using SPACommon.Objects;

namespace SPACommon
{
    /// <summary>
    /// A task of a schedule as the criteria and reports see it, whatever tool it was extracted from.
    /// Task driver plug-ins implement it to convert the tool's own tasks.
    /// </summary>
    public interface IBelrovelTask
    {
        /// <summary>
        /// Criteria key their results by UniqueID, not ID.
        /// </summary>
        string ID { get; set; }
        /// <summary>
        /// "file|uid" once extracted
        /// </summary>
        string UniqueID { get; set; }
        string Name { get; set; }
        DateTime Start { get; set; }
        DateTime Finish { get; set; }
        /// <summary>
        /// Duration in minutes
        /// </summary>
        double Duration { get; set; }
        /// <summary>
        /// Predecessors text as Microsoft Project writes it, e.g. "3,5SS+2 days"
        /// </summary>
        string Predecessors { get; set; }
        string ResourceNames { get; set; }
        int PercentComplete { get; set; }
        bool Summary { get; set; }
        bool ExternalTask { get; set; }
        ConstraintType ConstraintType { get; set; }
        DateTime StatusDate { get; set; }
        /// <summary>
        /// There is only a getter, so children are added to the list in place rather than replaced.
        /// </summary>
        List<IBelrovelTask> OutlineChildren { get; }

        /// <summary>
        /// BelrovelTaskBase.Initialize resets these three.
        /// </summary>
        bool HadError { get; }
        bool HadWarning { get; }
        string LastMessage { get; }

        EventHandler<TaskExtractionArgs> ExtractionUpdate { get; set; }

        bool CanConvert(object task);
        void Initialize();
        bool Convert(object task, string fileName, Dictionary<string, string> filteredTasks);
        IBelrovelTask Copy();
    }
}
