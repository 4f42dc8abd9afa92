using SPACommon;

namespace SPACriteria
{
    /// <summary>
    /// Rules the criteria share to classify tasks
    /// </summary>
    public class CriteriaUtils
    {
        public bool IsCompleteTask(IBelrovelTask task)
        {
            // Values above 100 also count as complete.
            return task.PercentComplete >= 100;
        }

        /// <summary>
        /// A discrete (non-summary) task that is not complete
        /// </summary>
        public bool IsIncompleteTask(IBelrovelTask task)
        {
            // Summary tasks never count as incomplete, so they drop out of criteria totals.
            return !task.Summary && !IsCompleteTask(task);
        }

        /// <summary>
        /// An incomplete discrete task that has no resource assigned
        /// </summary>
        public bool IsNoAssignedResourceTask(IBelrovelTask task)
        {
            // Null and empty both mean no resource; a whitespace-only name counts as assigned.
            return IsIncompleteTask(task) && string.IsNullOrEmpty(task.ResourceNames);
        }
    }
}
