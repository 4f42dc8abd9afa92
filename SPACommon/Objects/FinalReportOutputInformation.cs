/*
 * Groups a report's output file name, the WPF control that shows it, and its untyped data.
 */
using System.Windows.Controls;

namespace SPACommon.Objects
{
    public class FinalReportOutputInformation
    {
        public string FileName { get; set; }
        public UserControl OutputControl { get; set; }
        public object ReportData { get; set; }
    }
}
