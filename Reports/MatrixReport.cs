/*
 * Describes the Matrix report, which crosses the results of two criteria, to the host through the
 * ISPAReport members. It supplies an identifier from the shared report type ids, a name and a
 * description. It asks for report settings and leaves drawing to an external renderer, listing the
 * same four renderer identifiers as ComparisonReport.
 */
using System;
using System.Collections.Generic;
using SPACommon.Objects;
using SPACommon;

namespace Reports
{
    public class MatrixReport : ISPAReport
    {

        public string Id
        {
            get { return SPAInternal.ReportTypeIds.MatrixId; }
        }

        public string ReportName
        {
            get { return "Matrix"; }
        }

        public string ReportDescription
        {
            get { return "A table based report where the results of two criteria are cross sectioned."; }
        }

        /// <summary>
        /// Returns true for any input, empty or null, because none of the arguments is read.
        /// </summary>
        public bool RunReport(Dictionary<ExtractedTaskInformation, List<IBelrovelTask>> tasks,
            Dictionary<ExtractedTaskInformation, List<Score>> scores, object data)
        {
            return true;
        }

        /// <summary>
        /// Returns true on every call, since this class keeps no window of its own to show.
        /// </summary>
        public bool DisplayReport()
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
                // Built anew on each read, so changes a caller makes to the list are not seen by
                // later reads.
                return new System.Collections.Generic.List<string>() {"{50B01824-30A3-453c-8E3B-B6A9690840F9}", 
                    "{6F7CCEF9-C347-4e4a-9009-1C9F2D3470CF}", "{92E010F0-5618-4c00-B5B4-39D58A4E1894}", "{6C818566-AED2-43eb-B7ED-43518425623C}"};
            }
        }

        public System.Collections.Generic.List<SPACommon.Objects.OutputDefinition> FinalOutputs
        {
            get { throw new System.NotImplementedException(); }
        }
    }
}
