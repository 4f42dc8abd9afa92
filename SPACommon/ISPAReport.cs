/*
 * Declares a report plug-in: RunReport receives tasks and scores keyed by extracted file
 * information plus an untyped data object, and the report names the renderers it supports and
 * lists its outputs in FinalOutputs.
 */
using System.Collections.Generic;
using SPACommon.Objects;

namespace SPACommon
{
    /// <summary>
    /// A report plug-in.
    /// </summary>
    public interface ISPAReport
    {
        string Id { get; }
        string ReportName { get; }
        string ReportDescription { get; }
        bool DisplayReport();
        bool RunReport(Dictionary<ExtractedTaskInformation, List<IBelrovelTask>> tasks, Dictionary<ExtractedTaskInformation, List<Score>> scores, object data);
        bool HadError { get; }
        string LastError { get; }
        bool NeedsReportSettings { get; }
        bool BuiltInRenderer { get; }
        List<string> SupportedRenderers { get; }
        List<OutputDefinition> FinalOutputs { get; }
    }
}
