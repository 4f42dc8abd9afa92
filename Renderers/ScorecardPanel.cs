/*
 * Renders a report's scores for one task key as a vertical stack of score strips under a heading
 * that shows the set, the file, the report name and today's date. RenderScorecard rebuilds the
 * whole control on every call: it disposes the old children, builds the heading, and adds one
 * strip and separator per output item. It also stores the key, which FilterClicked later attaches
 * to every filter click the strips report before passing it on.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SPACommon.Objects;

namespace Renderers
{
    public partial class ScorecardPanel : UserControl
    {
        /// <summary>
        /// Key passed to the most recent RenderScorecard call; it stays null until the first
        /// render.
        /// </summary>
        private ExtractedTaskInformation Key;
        private Label labelProject;
        private Label labelDate;
        private Label labelReport;
        private Panel panelHeading;
        private List<ScoreStrip> scoreStrips;
        /// <summary>
        /// Created on first access, so callers never get null. It holds only the strips from the
        /// latest render.
        /// </summary>
        public List<ScoreStrip> ScoreStrips
        {
            get
            {
                if (scoreStrips == null)
                {
                    scoreStrips = new List<ScoreStrip>();
                }
                return scoreStrips;
            }
        }

        /// <summary>
        /// Raised by FilterClicked with this panel as sender.
        /// </summary>
        public EventHandler<RendererEventArgs> FilterLinkClicked;

        public ScorecardPanel()
        {
            InitializeComponent();
        }

        public void RenderScorecard(ReportOutput reportOutput, ExtractedTaskInformation key)
        {
            Key = key;
            this.SuspendLayout();

            // clear any existing content, releasing the controls removed
            Control[] removed = new Control[this.Controls.Count];
            this.Controls.CopyTo(removed, 0);
            this.Controls.Clear();
            ScoreStrips.Clear();
            foreach (Control control in removed)
            {
                control.Dispose();
            }

            // 44 is the heading panel's height of 39 plus a 5 pixel gap, so the first strip starts
            // just below the docked heading.
            int y=44;
            int width = this.ClientRectangle.Width;

            CreateHeadingPanel(key, reportOutput.ReportName);

            // create the scores - one per criteria/subcriteria
            foreach (ReportOutputItem reportOutputItem in reportOutput.OutputItems)
            {
		        // Each item's score is looked up by the same key, so the whole card shows one
		        // task's results.
		        Score score = reportOutputItem.Score[key];
                Criteria criterion = reportOutputItem.Criteria;
                ScoreStrip scoreStrip = new ScoreStrip(criterion, score, true);
                scoreStrip.FilterLinkClicked += FilterClicked;

                scoreStrip.Location = new Point(0, y);
                scoreStrip.Width = width;
                scoreStrip.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                Controls.Add(scoreStrip);
                // Strips are stacked by their heights: for example, three strips 30 high end at y
                // = 44 + 90 = 134.
                y += scoreStrip.Height;
                ScoreStrips.Add(scoreStrip);
                AddLine(y);
            }
            // The minimum scroll area is 450 wide and as tall as the stacked strips.
            AutoScrollMinSize = new Size(450, y);
            this.ResumeLayout();
        }
       private void CreateHeadingPanel(ExtractedTaskInformation key, string reportName)
        {
            // heading panel
            labelProject = new Label();
            labelDate = new Label();
            labelReport = new Label();
            panelHeading = new Panel();

            labelProject.AutoSize = true;
            labelProject.Location = new System.Drawing.Point(4, 4);
            labelProject.Name = "labelProject";
            labelProject.Size = new System.Drawing.Size(43, 13);
            labelProject.TabIndex = 0;
            labelProject.Text = String.Format("Set: {0} (File: {1})", key.ProjectSet, Path.GetFileNameWithoutExtension(key.FileName));

            labelReport.AutoSize = true;
            labelReport.Location = new System.Drawing.Point(5, 22);
            labelReport.Name = "labelReport";
            labelReport.Size = new System.Drawing.Size(42, 13);
            labelReport.TabIndex = 1;
            labelReport.Text = "Report: " + reportName;

            // Anchored to the top right, so the date stays at the right edge as the control
            // widens.
            labelDate.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            labelDate.AutoSize = true;
            labelDate.Location = new System.Drawing.Point(53, 4);
            labelDate.Name = "labelDate";
            labelDate.Size = new System.Drawing.Size(65, 13);
            labelDate.TabIndex = 2;
            labelDate.Text = DateTime.Now.ToShortDateString();

            panelHeading.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            panelHeading.Controls.Add(labelDate);
            panelHeading.Controls.Add(labelReport);
            panelHeading.Controls.Add(labelProject);
            panelHeading.Dock = System.Windows.Forms.DockStyle.Top;
            panelHeading.Location = new System.Drawing.Point(0, 0);
            panelHeading.Name = "panelHeading";
            panelHeading.Size = new System.Drawing.Size(123, 39);
            panelHeading.TabIndex = 0;

            this.Controls.Add(panelHeading);
        }

        /// <summary>
        /// Does nothing without subscribers. Otherwise it overwrites the strip's e.Key with the
        /// panel's stored key and raises the event again with this panel as sender.
        /// </summary>
        public void FilterClicked(object sender, RendererEventArgs e)
        {
            if (FilterLinkClicked != null)
            {
                e.Key = Key;
                FilterLinkClicked(this, e);
            }
        }
        /// <summary>
        /// Draws a one pixel light gray line at y and anchors it to stretch with the control's
        /// width.
        /// </summary>
        private void AddLine(int y)
        {
            Panel line = new Panel();
            // fixed size separator line
            line.Location = new Point(0, y);
            line.Width = this.Width;
            line.Height = 1;
            line.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            line.BackColor = Color.LightGray;
            this.Controls.Add(line);
        }
    }
}
