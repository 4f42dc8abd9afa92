/*
 * Tests ScorecardPanel with one project key and three low-is-good criteria scored 5, 15 and 25
 * percent. Rendering must set the project label, draw one strip per item in its grade colour, and
 * on a second render dispose the old strips. Clicking a strip's link must raise FilterLinkClicked
 * with the panel, the key and that item's score.
 */
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Renderers;
using SPACommon;
using SPACommon.Objects;
using Xunit;

namespace SPA.WinForms.Tests
{
    public class ScorecardPanelTests
    {
        /// <summary>
        /// The same key object goes into the output and into RenderScorecard, which the Assert.Same
        /// checks rely on.
        /// </summary>
        private static readonly ExtractedTaskInformation key = new ExtractedTaskInformation() { ProjectSet = "Set A", FileName = "/data/Plan.xml" };

        // graded low-is-good: green up to 10, yellow below 20, red above
        private static ReportOutput GradedOutput()
        {
            ReportOutput output = new ReportOutput() { ReportName = "Scorecard", ProjectKeys = new[] { key }.ToList() };
            // 5 is Green, 15 Yellow and 25 Red, in item order.
            foreach (float percent in new float[] { 5, 15, 25 })
            {
                Criteria criteria = new Criteria() { Name = "Criterion " + percent, Grading = GradingType.AscendingGoodness, ScoreType = ScoreType.Percent, LeftValue = 10, MiddleValue = 20 };
                ReportOutputItem item = new ReportOutputItem() { Criteria = criteria, Score = new SerializableDictionary<ExtractedTaskInformation, Score>() };
                item.Score[key] = new Score() { Percent = percent };
                output.OutputItems.Add(item);
            }
            return output;
        }

        [Fact]
        public void RenderScorecard_DrawsOneStripPerItemInItsGradeColour()
        {
            ScorecardPanel panel = new ScorecardPanel();
            panel.RenderScorecard(GradedOutput(), key);

            // The label shows the set name and the file name without its folder or extension.
            Assert.Equal("Set: Set A (File: Plan)", panel.Controls.Find("labelProject", true).Single().Text);
            Assert.Equal(3, panel.ScoreStrips.Count);
            Color[] grades = { Color.Green, Color.Yellow, Color.Red };
            for (int i = 0; i < grades.Length; i++)
            {
                // At width 700 the bitmap must keep the strip's own height.
                Bitmap image = panel.ScoreStrips[i].RenderAsBitmap(700, 0, 0);
                Assert.Equal(new Size(700, panel.ScoreStrips[i].Height), image.Size);
                // the middle of the grade square
                Assert.Equal(grades[i].ToArgb(), image.GetPixel(14, 16).ToArgb());
            }

            // rendered again: only the new strips, the old ones released
            ScoreStrip first = panel.ScoreStrips[0];
            // The second render uses a new output but the same key.
            panel.RenderScorecard(GradedOutput(), key);
            Assert.Equal(3, panel.ScoreStrips.Count);
            Assert.DoesNotContain(first, panel.ScoreStrips);
            // The replaced strip must be disposed, not just removed.
            Assert.True(first.IsDisposed);
        }

        [Fact]
        public void FilterLinkClick_RaisesPanelEventWithPanelKey()
        {
            ReportOutput output = GradedOutput();
            ScorecardPanel panel = new ScorecardPanel();
            panel.RenderScorecard(output, key);
            object sender = null;
            RendererEventArgs args = null;
            panel.FilterLinkClicked += (s, e) => { sender = s; args = e; };

            // The second strip, for the 15 percent item, must hold exactly one link.
            LinkLabel link = panel.ScoreStrips[1].Controls.OfType<LinkLabel>().Single();
            // OnLinkClicked is not public, so reflection fires the click without showing any
            // window.
            typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });

            Assert.Same(panel, sender);
            Assert.Same(key, args.Key);
            // The score passed on must be that item's own Score object for the key.
            Assert.Same(output.OutputItems[1].Score[key], args.Score);
        }
    }
}
