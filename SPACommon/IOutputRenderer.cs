/*
 * Declares the contract of an output renderer plug-in and the delegate of its OutputRequest event.
 * An implementation describes itself through read-only properties, takes settings through
 * Initialize or its settings form, and lists what it produced in FinalOutputs. DoOutputDisplay and
 * DoOutputFile then act on those definitions. ScorecardRenderer, for one, fills FinalOutputs in
 * RenderOutput and serves displays only for definitions it created there.
 */
using System.Collections.Generic;
using SPACommon.Objects;

namespace SPACommon
{
    /// <summary>
    /// The signature matches EventHandler&lt;RendererEventArgs&gt;, so a handler of one can forward
    /// to the other.
    /// </summary>
    public delegate void OutputRequestDelegate(object sender, RendererEventArgs e);

    /// <summary>
    /// An output renderer plug-in: turns a report output into files or displays.
    /// </summary>
    public interface IOutputRenderer
    {
        event OutputRequestDelegate OutputRequest;

        string Id { get; }
        string RendererName { get; }
        string ImageFileName { get; }
        string SmallImageFileName { get; }
        string Author { get; }
        string Company { get; }
        string Version { get; }
        string LastError { get; }
        bool RequiresOutput { get; }
        bool CanCopy { get; }
        bool CanPrint { get; }
        bool HasCustomSettings { get; }
        bool HasDefaultSettings { get; }
        List<OutputDefinition> FinalOutputs { get; }

        void DoCopy();
        void DoPrint();
        /// <summary>
        /// The dictionary is passed by ref, so an implementation may replace it; the bool reports
        /// whether settings were taken.
        /// </summary>
        bool ShowCustomSettingsForm(ref Dictionary<string, string> settings);
        bool Initialize(Dictionary<string, string> settings);
        bool RenderOutput(ReportOutput reportOutput, FinalReportOutputInformation finalReportInformation);
        /// <summary>
        /// May return null: ScorecardRenderer does so, with LastError set, for a definition it does
        /// not know.
        /// </summary>
        System.Windows.Controls.UserControl DoOutputDisplay(OutputDefinition outputDefinition);
        bool DoOutputFile(OutputDefinition outputDefinition);
        Dictionary<string, string> GetDefaultSettings(string reportId);
    }
}
