/*
 * An output renderer that writes no files and only builds displays. RenderOutput adds one
 * OutputDefinition per project key of the report output and remembers which key each definition Id
 * stands for. It also keeps the report output, so it must run before DoOutputDisplay, which builds
 * a ScorecardOutput with scorecards for all keys and shows the one requested. Task links clicked
 * in a scorecard come back through FilterClicked and leave as the OutputRequest event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SPACommon.Objects;
using SPACommon;

namespace Renderers
{
    /// <summary>
    /// Shows a report output as scorecards: one display per file of the report, all held by one ScorecardOutput
    /// </summary>
    public class ScorecardRenderer : IOutputRenderer
    {
        private string lastError = "";
        private ReportOutput reportOutput;
        /// <summary>
        /// Maps each OutputDefinition.Id to the project key it was created for; filled by
        /// RenderOutput and read by DoOutputDisplay.
        /// </summary>
        private Dictionary<string, ExtractedTaskInformation> outputKeys = new Dictionary<string, ExtractedTaskInformation>();

        public string LastError
        {
            get { return lastError; }
        }

        #region IOutputRenderer Members

        public event OutputRequestDelegate OutputRequest;

        public string ImageFileName
        {
            get { return "Scorecard-64.png"; }
        }

        public string SmallImageFileName
        {
            get { return "scorecard.png"; }
        }

        public string RendererName
        {
            get { return "Scorecard"; }
        }

        public string Author
        {
            get { return Globals.Author; }
        }

        public string Company
        {
            get { return Globals.Author; }
        }

        public string Version
        {
            get { return Globals.Version; }
        }

        public bool RequiresOutput
        {
            get { return false; }
        }

        public bool CanCopy
        {
            get { return false; }
        }

        public bool CanPrint
        {
            get { return false; }
        }

        private List<OutputDefinition> finalOutputs;
        public List<OutputDefinition> FinalOutputs
        {
            get
            {
                // The list is created on first read, so callers get an empty list instead of null.
                if (finalOutputs == null)
                {
                    finalOutputs = new List<OutputDefinition>();
                }
                return finalOutputs;
            }
        }

        public void DoCopy()
        {

        }

        public void DoPrint()
        {

        }

        public string Id
        {
            get { return "{7E77349D-E33D-4458-9736-63CA183E5F8F}"; }
        }

        public bool HasCustomSettings
        {
            get { return false; }
        }

        public bool ShowCustomSettingsForm(ref Dictionary<string, string> settings)
        {
            return false;
        }

        public bool Initialize(Dictionary<string, string> settings)
        {
            return true;
        }

        public bool RenderOutput(ReportOutput reportOutput, FinalReportOutputInformation finalReportInformation)
        {
            //Error checking... make sure there are items to process
            if (reportOutput.OutputItems.Count() == 0)
            {
                // An empty output still adds one "Error" definition with neither display nor file,
                // and the reason is left in LastError.
                FinalOutputs.Add(new OutputDefinition() { DisplayName = "Error", HasOutputDisplay = false, HasOutputFile = false });
                lastError = "No report items to generate";
                return false;
            }

            // The output is kept for DoOutputDisplay, and a later call replaces it; FinalOutputs
            // is not cleared, so definitions from earlier calls stay listed.
            this.reportOutput = reportOutput;
            foreach (ExtractedTaskInformation key in reportOutput.ProjectKeys)
            {
                OutputDefinition outputDefinition = new OutputDefinition()
                {
                    HasOutputDisplay = true,
                    HasOutputFile = false,
                    InputName = key.FileName,
                    DisplayName = key.ProjectSet,
                    SmallImageFile = SmallImageFileName
                };
                // Indexer assignment overwrites an existing entry instead of throwing if an Id
                // repeats.
                outputKeys[outputDefinition.Id] = key;
                FinalOutputs.Add(outputDefinition);
            }
            return true;
        }

        public System.Windows.Controls.UserControl DoOutputDisplay(OutputDefinition outputDefinition)
        {
            ExtractedTaskInformation shownKey;
            // Returns null with LastError set when RenderOutput has not run or the definition was
            // not created by it.
            if (reportOutput == null || !outputKeys.TryGetValue(outputDefinition.Id, out shownKey))
            {
                lastError = "No scorecard for " + outputDefinition.DisplayName;
                return null;
            }

            ScorecardOutput scorecardOutput = new ScorecardOutput();
            // Filter clicks of the new control go to FilterClicked, which re-raises them as
            // OutputRequest with this renderer as sender.
            scorecardOutput.FilterLinkClicked += FilterClicked;
            // Every project key gets a scorecard in the control, not only the requested one; the
            // requested key's ProjectSet is then passed to DisplayScores.
            foreach (ExtractedTaskInformation key in reportOutput.ProjectKeys)
            {
                scorecardOutput.AddScorecard(reportOutput, key);
            }
            scorecardOutput.DisplayScores(shownKey.ProjectSet);
            return scorecardOutput;
        }

        public bool DoOutputFile(OutputDefinition outputDefinition)
        {
            return false;
        }

        public bool HasDefaultSettings
        {
            get { return false; }
        }

        public Dictionary<string, string> GetDefaultSettings(string reportId)
        {
            return new Dictionary<string, string>();
        }
        #endregion

        private void FilterClicked(object sender, RendererEventArgs e)
        {
            // With no subscriber the request is dropped.
            if (OutputRequest != null)
            {
                OutputRequest(this, e);
            }
        }
    }
}
