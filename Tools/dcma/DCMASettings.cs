using System;
using SPAInternal;
using SPACommon.Metrics;

namespace SPA.Tools.dcma
{
    /// <summary>
    /// What the 14 point assessment window hands its background worker
    /// </summary>
    public class DCMASettings
    {
        public string ProjectFileName { get; set; }
        public string ApplicationFolder { get; set; }
        /// <summary>
        /// How Level of Effort tasks are identified: not at all, by a flag field, a text field equal to LOEFieldValue, or a filter
        /// </summary>
        public MappingRelationship LOEMappingRelationship { get; set; }
        public string LOEFieldName { get; set; }
        /// <summary>
        /// Read only for TextField mapping; a flag field is always compared with "Yes".
        /// </summary>
        public string LOEFieldValue { get; set; }
        public string LOEFilterName { get; set; }
        public DetailPlanningPeriod PlanningPeriod { get; set; }
        /// <summary>
        /// Read only when PlanningPeriod is CustomDateRange; tasks starting after this date are
        /// left out.
        /// </summary>
        public DateTime DetailPeriodEndDate { get; set; }
    }
}
