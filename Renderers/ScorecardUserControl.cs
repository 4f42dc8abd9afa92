using System.Windows.Controls;
using System.Windows.Forms.Integration;

namespace Renderers
{
    /// <summary>
    /// The WPF control a scorecard document window shows: hosts the Windows Forms ScorecardPanel
    /// </summary>
    public class ScorecardUserControl : UserControl
    {
        /// <summary>
        /// Created with the control and exposed so callers can render into it; the WindowsFormsHost
        /// lets this Windows Forms panel sit in WPF content.
        /// </summary>
        private ScorecardPanel scorecardPanel = new ScorecardPanel();

        public ScorecardPanel ScorecardPanel
        {
            get { return scorecardPanel; }
        }

        public ScorecardUserControl()
        {
            WindowsFormsHost host = new WindowsFormsHost();
            host.Child = scorecardPanel;
            this.Content = host;
        }
    }
}
