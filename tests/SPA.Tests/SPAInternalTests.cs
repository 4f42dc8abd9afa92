/*
 * Tests pieces of the internal library. The plugin managers must find the Project task driver and
 * a given task provider. ScoringHelper colours are checked for each grading type, and unmet
 * prerequisites must turn any grade gray. ReleaseManager maps licence dates to versions.
 * TreeSetItemManager copies the default sets and reads back a save, while the user's own saved
 * file is moved aside and then restored.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using SPACommon;
using SPACommon.Objects;
using SPAInternal;
using SPAInternal.Objects;
using SPATasks;
using Xunit;

namespace SPA.Tests
{
    public class SPAInternalTests
    {
        [Fact]
        public void PluginManagers_FindTheTaskDriverAndTheTaskProvider()
        {
            // Exactly one driver in the list may be an MSProjectTask.
            Assert.Single(TaskDriverPluginManager.Instance.GetTaskDriverList().OfType<MSProjectTask>());
            Assert.Contains(TaskProviderPluginManager.Instance.GetTaskProviderList(), p => p.Id == "E42E8CE9-86BB-4e9a-9241-A5DA8D04CCD7");
        }

        /// <summary>
        /// RANGE around 50: 40 and 60 give Yellow, 30 and 70 give Red. AscendingGoodness with 10
        /// and 20 gives 5 Green, 15 Yellow and 25 Red, but with only two colours 15 turns Green.
        /// </summary>
        [Theory]
        // grading, left, middle, end, colours, score type, score (percent / matched / raw all set to it unless noted), expected
        [InlineData(GradingType.RANGE, 50, 5, 10, 3, ScoreType.Percent, 50, "Green")]
        [InlineData(GradingType.RANGE, 50, 5, 10, 3, ScoreType.Percent, 60, "Yellow")]
        [InlineData(GradingType.RANGE, 50, 5, 10, 3, ScoreType.Percent, 40, "Yellow")]
        [InlineData(GradingType.RANGE, 50, 5, 10, 3, ScoreType.Percent, 70, "Red")]
        [InlineData(GradingType.RANGE, 50, 5, 10, 3, ScoreType.Percent, 30, "Red")]
        [InlineData(GradingType.EXCEPTION, 0, 0, 0, 3, ScoreType.MatchedTasks, 0, "Green")]
        [InlineData(GradingType.EXCEPTION, 0, 0, 0, 3, ScoreType.MatchedTasks, 3, "Red")]
        [InlineData(GradingType.AscendingGoodness, 10, 20, 0, 3, ScoreType.Raw, 5, "Green")]
        [InlineData(GradingType.AscendingGoodness, 10, 20, 0, 3, ScoreType.Raw, 15, "Yellow")]
        [InlineData(GradingType.AscendingGoodness, 10, 20, 0, 3, ScoreType.Raw, 25, "Red")]
        [InlineData(GradingType.AscendingGoodness, 10, 20, 0, 2, ScoreType.Raw, 15, "Green")]
        public void ScoringHelper_ColoursEachGradingBranch(GradingType grading, double left, double middle, double end, int colours, ScoreType scoreType, int value, string expected)
        {
            var criteria = new Criteria { Grading = grading, LeftValue = left, MiddleValue = middle, EndValue = end, ScoreColorCount = colours, ScoreType = scoreType };
            // only the value the score type names is set; the others would give another colour
            var score = new Score
            {
                Percent = scoreType == ScoreType.Percent ? value : 1000,
                Matched = scoreType == ScoreType.MatchedTasks ? value : 1000,
                Raw = scoreType == ScoreType.Raw ? value : 1000
            };

            Assert.Equal(Color.FromName(expected), ScoringHelper.GetScoreColor(criteria, score));
            // GetScoringValue must read the field the score type names; a wrong field would return
            // 1000.
            Assert.Equal(value, ScoringHelper.GetScoringValue(criteria, score));
            // With prerequisites unmet, Gray replaces the colour just checked, whatever the grade.
            score.PrerequisitesSatisfied = false;
            Assert.Equal(Color.Gray, ScoringHelper.GetScoreColor(criteria, score));
        }

        [Fact]
        public void ReleaseManager_AllowsTheLastVersionReleasedBeforeTheLicenceDate()
        {
            // An instance is made and dropped; only the static lookups are checked.
            new ReleaseManager();

            Assert.Equal("0.8.9.0", ReleaseManager.lastVersionAllowed(new DateTime(2007, 1, 1)));
            Assert.Equal("0.8.1.0", ReleaseManager.lastVersionAllowed(new DateTime(2006, 11, 1)));
            // The earliest date falls back to LAST_FREE_RELEASE.
            Assert.Equal(ReleaseManager.LAST_FREE_RELEASE, ReleaseManager.lastVersionAllowed(new DateTime(2006, 10, 1)));
        }

        [Fact]
        public void TreeSetItemManager_CopiesTheDefaultSetsThenRoundTripsASave()
        {
            var manager = new TreeSetItemManager();
            // This is the real saved-sets file in the app data folder; any existing copy is moved
            // aside, overwriting an old aside copy, and put back in finally.
            string saved = Path.Combine(SPACommon.Globals.AppDataFolder, "ItemSet.xml");
            string aside = saved + ".test";
            if (File.Exists(saved))
            {
                File.Move(saved, aside, true);
            }
            try
            {
                // A random, nonexistent temp path must still give the three default sets and write
                // the saved file.
                List<TreeSetItem> items = manager.LoadTreeItems(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml"));
                Assert.Equal(new[] { "Analysis Sets", "Project Sets", "Report Sets" }, items.Select(i => i.Name));
                Assert.True(File.Exists(saved));

                // Index 1 is Project Sets in the order asserted above.
                items[1].Children.Add(new TreeSetItem { Name = "Sample", Id = "1", SetType = SetItemType.ProjectSet });
                // The new child must come back from disk with its name, id and type.
                manager.SaveTreeItems(items, saved);
                TreeSetItem loaded = manager.LoadTreeItems(saved)[1].Children.Single();
                Assert.Equal(("Sample", "1", SetItemType.ProjectSet), (loaded.Name, loaded.Id, loaded.SetType));
            }
            finally
            {
                // The test's file is deleted before the user's copy is restored.
                File.Delete(saved);
                if (File.Exists(aside))
                {
                    File.Move(aside, saved);
                }
            }
        }
    }
}
