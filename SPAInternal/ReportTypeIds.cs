using System.Collections.Generic;

namespace SPAInternal
{
    public enum InternalReportType
    {
        Simple,
        Matrix,
        Comparison
    }

    /// <summary>
    /// Ids of the built-in report types, which the renderers lay out each in their own way.
    /// </summary>
    public class ReportTypeIds
    {
        /// <summary>
        /// Lookups in ReportType use the default string comparer, so ids must match exactly,
        /// including case and braces.
        /// </summary>
        public const string SimpleListId = "{84342966-C716-4bd9-BDC9-D2FB1F7BF5B0}";
        public const string MatrixId = "{D658E1BE-28C3-417e-864E-8865B05FB88D}";
        public const string ComparisonId = "{256D556D-EA6B-4f5d-BF3D-C5FF8B629016}";

        /// <summary>
        /// An id not listed here makes the indexer throw KeyNotFoundException. Use TryGetValue when
        /// the id may be another report's.
        /// </summary>
        public static readonly Dictionary<string, InternalReportType> ReportType = new Dictionary<string, InternalReportType>()
        {
            { SimpleListId, InternalReportType.Simple },
            { MatrixId, InternalReportType.Matrix },
            { ComparisonId, InternalReportType.Comparison }
        };
    }
}
