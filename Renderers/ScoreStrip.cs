/*
 * A Windows Forms control that shows one criterion's result as a coloured square, the criterion
 * name, the formatted score and an optional "Show tasks" link. The constructor works out the
 * colour and text once through ScoringHelper and keeps them in fields. That way the live control
 * and RenderAsBitmap, which draws the same layout without child controls, show identical values.
 * Clicking the link raises FilterLinkClicked carrying the strip's Score.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SPACommon;
using SPACommon.Objects;
using SPAInternal;

namespace Renderers
{
    /// <summary>
    /// One line of a scorecard: the criterion's grade colour, its name, its score value and a link to its tasks
    /// </summary>
    public class ScoreStrip : UserControl
    {
        private Criteria criteria;
        private Score score;
        private Color scoreColor;
        private string scoreText;
        private Panel panelColor;
        private Label labelName;
        private Label labelScore;
        private LinkLabel linkLabelFilter;

        public event EventHandler<RendererEventArgs> FilterLinkClicked;

        public ScoreStrip(Criteria criteria, Score score, bool showFilterLink)
        {
            this.criteria = criteria;
            this.score = score;
            this.scoreColor = ScoringHelper.GetScoreColor(criteria, score);
            double value = ScoringHelper.GetScoringValue(criteria, score);
            // Matched-task and raw scores are counts shown without decimals, so 12.0 becomes "12";
            // every other score type gets one decimal, so 87.24 becomes "87.2".
            this.scoreText = (criteria.ScoreType == ScoreType.MatchedTasks || criteria.ScoreType == ScoreType.Raw) ? value.ToString("f0") : value.ToString("f1");

            this.Height = 32;
            this.Width = 450;
            this.BackColor = Color.White;

            panelColor = new Panel();
            panelColor.Location = new Point(4, 6);
            panelColor.Size = new Size(20, 20);
            panelColor.BorderStyle = BorderStyle.FixedSingle;
            panelColor.BackColor = scoreColor;

            labelName = new Label();
            labelName.Location = new Point(30, 9);
            // These positions are computed from the Width of 450 set above, so Width must be
            // assigned first: the name label is 260 wide, the score starts at 295 and the link at
            // 375. The anchors keep score and link against the right edge and stretch the name
            // when the strip is resized.
            labelName.Size = new Size(this.Width - 190, 16);
            labelName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            labelName.Text = criteria.Name;

            labelScore = new Label();
            labelScore.Location = new Point(this.Width - 155, 9);
            labelScore.Size = new Size(70, 16);
            labelScore.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            labelScore.TextAlign = ContentAlignment.TopRight;
            labelScore.Text = scoreText;

            linkLabelFilter = new LinkLabel();
            linkLabelFilter.Location = new Point(this.Width - 75, 9);
            linkLabelFilter.Size = new Size(70, 16);
            linkLabelFilter.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            linkLabelFilter.Text = "Show tasks";
            // The link is always created and laid out but is hidden when showFilterLink is false,
            // so every strip keeps the same layout.
            linkLabelFilter.Visible = showFilterLink;
            linkLabelFilter.LinkClicked += linkLabelFilter_LinkClicked;

            this.Controls.Add(panelColor);
            this.Controls.Add(labelName);
            this.Controls.Add(labelScore);
            this.Controls.Add(linkLabelFilter);
        }

        private void linkLabelFilter_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Without a subscriber the click does nothing.
            if (FilterLinkClicked != null)
            {
                FilterLinkClicked(this, new RendererEventArgs() { Score = score });
            }
        }

        /// <summary>
        /// Draws the strip (colour, name and score value) into a new bitmap of the given width and the strip's height
        /// </summary>
        public Bitmap RenderAsBitmap(int width, int x, int y)
        {
            // The x and y offsets move the square, name and score row, but the score is
            // right-aligned at width - 10 whatever x is. The white background and bottom line span
            // the whole bitmap. Disposing the returned Bitmap is left to the caller.
            Bitmap bmp = new Bitmap(width, this.Height);
            using (Graphics gfx = Graphics.FromImage(bmp))
            using (SolidBrush textBrush = new SolidBrush(Color.Black))
            using (SolidBrush colorBrush = new SolidBrush(scoreColor))
            using (StringFormat format = new StringFormat())
            {
                gfx.FillRectangle(Brushes.White, 0, 0, width, this.Height);
                gfx.FillRectangle(colorBrush, x + 4, y + 6, 20, 20);
                gfx.DrawRectangle(Pens.Black, x + 4, y + 6, 20, 20);
                gfx.DrawString(criteria.Name, this.Font, textBrush, x + 30, y + 9);
                // Far alignment makes the point passed to DrawString the right end of the score
                // text instead of its start.
                format.Alignment = StringAlignment.Far;
                gfx.DrawString(scoreText, this.Font, textBrush, width - 10, y + 9, format);
                // A light grey line on the last pixel row separates strips drawn one above
                // another.
                gfx.DrawLine(Pens.LightGray, 0, this.Height - 1, width, this.Height - 1);
            }
            return bmp;
        }
    }
}
