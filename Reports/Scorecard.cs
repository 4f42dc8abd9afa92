/*
 * Describes the Scorecard report to the host through the ISPAReport members. Unlike the other
 * table reports, its identifier is a literal here and not one of the shared report type ids. It
 * asks for report settings and leaves drawing to an external renderer, accepting one renderer
 * identifier.
 */
using System;
using System.Collections.Generic;
using SPACommon.Objects;
using SPACommon;

namespace Reports
{
    public class Scorecard : ISPAReport
    {
        public string Id
        {
            get { return "{CEC25E60-6D04-49c1-B167-18C2A7500731}"; }
        }

        public string ReportName
        {
            get { return "Scorecard"; }
        }

        public string ReportDescription
        {
            get { return "A simple list of items displayed in the standard Belrovel scorecard format."; }
        }

        public bool DisplayReport()
        {
            return true;
        }

        /// <summary>
        /// Returns true for any input because none of the arguments is read.
        /// </summary>
        public bool RunReport(Dictionary<ExtractedTaskInformation, List<IBelrovelTask>> tasks,
            Dictionary<ExtractedTaskInformation, List<Score>> scores, object data)
        { 
            return true;
        }

        private bool hadError;
        public bool HadError
        {
            get { return hadError; }
        }

        private string lastError = "";
        public string LastError
        {
            get { return lastError; }
        }

        public bool NeedsReportSettings
        {
            get { return true; }
        }

        public bool BuiltInRenderer
        {
            get { return false; }
        }

        public List<string> SupportedRenderers
        {
            get
            {
                // Only this one renderer identifier is offered, so the host has a single choice
                // for this report.
                return new System.Collections.Generic.List<string>() { "{7E77349D-E33D-4458-9736-63CA183E5F8F}" };
            }
        }

        public System.Collections.Generic.List<SPACommon.Objects.OutputDefinition> FinalOutputs
        {
            get { throw new System.NotImplementedException(); }
        }
    }
}
