/*
 * Checks the Word, Excel and PowerPoint renderers, and the shared field-text helpers, on report
 * outputs built in memory rather than extracted from plans. Each test builds a ReportOutput with
 * MakeOutput and renders it through Render in the order the host uses. It then finds each written
 * file through FinalOutputs and reads it back with Rows, which turns either the table-line layout
 * or the cell-per-line layout into rows of cell texts. A few tests also open written files, or
 * change the reported version, through the PowerPoint application instance that OfficeUtils
 * returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Renderers;
using SPACommon;
using SPACommon.Objects;
using SPAInternal;
using SPAInternal.Objects;
using Xunit;

namespace SPA.Tests
{
    public class RenderersTests : IDisposable
    {
        private const string Unassigned = "Tasks Without Assigned Resources";
        private const string Dangling = "Dangling Activities";
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own directory: the
        /// constructor creates it and Dispose deletes it.
        /// </summary>
        private readonly string outputDirectory = Path.Combine(Path.GetTempPath(), "spa-renderers-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Both keys share the project set and differ only by file name. They key every score
        /// dictionary, and FinalOutputs is matched against their file names.
        /// </summary>
        private static readonly ExtractedTaskInformation Alpha = new ExtractedTaskInformation { ProjectSet = "Set A", FileName = "/data/alpha.xml" };
        private static readonly ExtractedTaskInformation Beta = new ExtractedTaskInformation { ProjectSet = "Set A", FileName = "/data/beta.xml" };

        public RenderersTests()
        {
            Directory.CreateDirectory(outputDirectory);
        }

        public void Dispose()
        {
            Directory.Delete(outputDirectory, true);
        }

        /// <summary>
        /// Each row names one renderer that CreateDriver understands.
        /// </summary>
        public static IEnumerable<object[]> Drivers()
        {
            return new[] { new object[] { "Word" }, new object[] { "Excel" }, new object[] { "PowerPoint" } };
        }

        /// <summary>
        /// MatchedIds holds the bare IDs. MatchedTasks gets one entry per ID, with a "p|" unique
        /// identifier, the name "Task " plus the ID, and the same fixed start and finish.
        /// </summary>
        private static Score MakeScore(string criteriaId, float percent, int matched, int raw, params string[] taskIds)
        {
            Score score = new Score { CriteriaId = criteriaId, Percent = percent, Matched = matched, Raw = raw };
            score.MatchedIds.AddRange(taskIds);
            score.MatchedTasks.AddRange(taskIds.Select(id => new TaskInformation { UniqueIdentifier = "p|" + id, TaskName = "Task " + id, StartDate = new DateTime(2024, 1, 1), FinishDate = new DateTime(2024, 1, 5) }));
            return score;
        }

        /// <summary>
        /// The number is used as both row and column number. Each file's score is stored twice: in
        /// Score, and as a one-element list in FullScoresByProject.
        /// </summary>
        private static ReportOutputItem MakeItem(string name, string id, ScoreType scoreType, int number, Score alpha, Score beta)
        {
            ReportOutputItem item = new ReportOutputItem
            {
                RowNumber = number,
                ColumnNumber = number,
                Criteria = new Criteria { Name = name, FilterId = id, Description = name + " check", ScoreType = scoreType },
                Score = new SerializableDictionary<ExtractedTaskInformation, Score> { { Alpha, alpha }, { Beta, beta } }
            };
            item.FullScoresByProject[Alpha] = new List<Score> { alpha };
            item.FullScoresByProject[Beta] = new List<Score> { beta };
            return item;
        }

        // two criteria on two files: alpha matches T1 / nothing, beta matches T1, T2 / T2
        private static ReportOutput MakeOutput(string reportTypeId, bool withItems = true)
        {
            // ProjectKeys lists alpha before beta, and the comparison output follows that order.
            ReportOutput output = new ReportOutput { ReportTypeId = reportTypeId, ReportName = "Check", ProjectKeys = new List<ExtractedTaskInformation> { Alpha, Beta } };
            if (withItems)
            {
                // The first criterion is scored as a percent: alpha 12.5 with 1 matched of 3, beta
                // 25 with 2 matched of 5.
                output.OutputItems.Add(MakeItem(Unassigned, "c1", ScoreType.Percent, 1, MakeScore("c1", 12.5f, 1, 3, "T1"), MakeScore("c1", 25f, 2, 5, "T1", "T2")));
                // The second criterion is scored as a raw count: alpha matches nothing out of 0,
                // beta matches T2 with a raw count of 2.
                output.OutputItems.Add(MakeItem(Dangling, "c2", ScoreType.RawCount, 2, MakeScore("c2", 0f, 0, 0), MakeScore("c2", 10f, 1, 2, "T2")));
            }
            return output;
        }

        private static IOutputRenderer CreateDriver(string name)
        {
            // Any name other than Word or Excel gives PowerPoint.
            return name == "Word" ? new WordDriver() : name == "Excel" ? (IOutputRenderer)new ExcelGraphicsDriver() : new PowerPointDriver();
        }

        // as the host calls a renderer: default settings for the report with an output directory, Initialize, RenderOutput
        private IOutputRenderer Render(string driverName, ReportOutput output, out bool rendered, string templateFile = null, string sheetName = null)
        {
            IOutputRenderer driver = CreateDriver(driverName);
            // The renderer's defaults for the report type are taken first and only the given keys
            // are overridden, so the template comes from the defaults unless one is passed.
            Dictionary<string, string> settings = driver.GetDefaultSettings(output.ReportTypeId);
            settings["OutputDirectory"] = outputDirectory;
            if (templateFile != null)
            {
                settings["TemplateFile"] = templateFile;
            }
            if (sheetName != null)
            {
                settings["SheetName"] = sheetName;
            }
            driver.Initialize(settings);
            // RenderOutput runs only after Initialize has received the settings.
            rendered = driver.RenderOutput(output, new FinalReportOutputInformation());
            return driver;
        }

        private string OutputFile(IOutputRenderer driver, ExtractedTaskInformation key)
        {
            // Single requires exactly one output per input file, and the next line checks it was
            // written into this test's directory.
            OutputDefinition definition = driver.FinalOutputs.Single(o => o.InputName == key.FileName);
            Assert.Equal(outputDirectory, Path.GetDirectoryName(definition.OutputFileName));
            return definition.OutputFileName;
        }

        // the table rows of an output file as cell texts: Word and PowerPoint write a row as "|cell|cell|" (a link as
        // "[text](#mark)"), Excel each cell as a line "address<TAB>value[<TAB>#link]" in row order
        private static List<string[]> Rows(string file)
        {
            // For example, the Excel lines "A3<TAB>Name" and "B3<TAB>Desc" become the row {Name,
            // Desc}, and the line "|a|[b](#t)|" becomes {a, b}.
            List<string[]> rows = new List<string[]>();
            string lastRow = null;
            foreach (string line in File.ReadAllLines(file))
            {
                string[] parts = line.Split('\t');
                // The leading column letters are dropped, so "A3" and "B3" both give the row key
                // "3".
                string row = new string(parts[0].SkipWhile(char.IsLetter).ToArray());
                // A cell joins the previous row only when the line just before it was a cell with
                // the same row key.
                if (parts.Length > 1 && row == lastRow)
                {
                    rows[rows.Count - 1] = rows.Last().Concat(new[] { parts[1] }).ToArray();
                }
                else if (parts.Length > 1)
                {
                    rows.Add(new[] { parts[1] });
                }
                else if (line.StartsWith("|"))
                {
                    // The first and last characters are cut off as the outer bars, and each link
                    // is reduced to its text before the split.
                    rows.Add(Regex.Replace(line.Substring(1, line.Length - 2), @"\[([^\]]*)\]\(#[^)]*\)", "$1").Split('|'));
                }
                // Any line that is not a cell clears the key, so the next cell always starts a new
                // row.
                lastRow = parts.Length > 1 ? row : null;
            }
            return rows;
        }

        private static double[] Values(List<string[]> rows, string name)
        {
            // The last row whose first cell is the name wins. Its other non-empty cells are parsed
            // as numbers.
            return rows.Last(r => r[0] == name).Skip(1).Where(c => c != "").Select(double.Parse).ToArray();
        }

        [Theory]
        [MemberData(nameof(Drivers))]
        public void SimpleListWritesEachCriterionWithItsScorePerFile(string driverName)
        {
            ReportOutput output = MakeOutput(ReportTypeIds.SimpleListId);
            IOutputRenderer driver = Render(driverName, output, out bool rendered);

            Assert.True(rendered, driver.LastError);
            Assert.Equal(2, driver.FinalOutputs.Count);
            foreach (ExtractedTaskInformation key in new[] { Alpha, Beta })
            {
                string file = OutputFile(driver, key);
                Assert.Contains("Set A", File.ReadAllText(file));
                Assert.DoesNotContain("{", File.ReadAllText(file));
                foreach (ReportOutputItem item in output.OutputItems)
                {
                    // The expected row holds the name, the description and the score text for this
                    // file, formatted the way RendererCommon formats it.
                    string[] expected = { item.Criteria.Name, item.Criteria.Description, RendererCommon.GetFieldText("score", InternalReportType.Simple, item, key) };
                    Assert.Contains(Rows(file), r => r.SequenceEqual(expected));
                }
                // No row of the output may be made of empty cells only.
                Assert.DoesNotContain(Rows(file), r => r.All(c => c == ""));
            }
        }

        // 15 items: only the table's last row passes the slide's foot; 60 items: the moved rows need more slides
        [Theory]
        [InlineData(15)]
        [InlineData(60)]
        public void PowerPointSplitsALongTableUntilEachPartFitsItsSlide(int items)
        {
            ReportOutput output = MakeOutput(ReportTypeIds.SimpleListId);
            // Criteria 3 up to the item count are added with zero scores, so 15 items means 13
            // extra rows.
            for (int number = 3; number <= items; number++)
            {
                output.OutputItems.Add(MakeItem("Criterion " + number, "c" + number, ScoreType.RawCount, number, MakeScore("c" + number, 0f, 0, 0), MakeScore("c" + number, 0f, 0, 0)));
            }
            IOutputRenderer driver = Render("PowerPoint", output, out bool rendered);

            Assert.True(rendered, driver.LastError);
            string file = OutputFile(driver, Beta);
            // Each criterion must appear in some row of beta's file, however the table was split
            // across slides.
            Assert.All(output.OutputItems, item => Assert.Contains(Rows(file), r => r[0] == item.Criteria.Name));
            var presentation = OfficeUtils.GetPowerPointInstance().Presentations.Open(file, Microsoft.Office.Core.MsoTriState.msoTrue, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoFalse);
            foreach (Microsoft.Office.Interop.PowerPoint.Slide slide in presentation.Slides)
            {
                foreach (Microsoft.Office.Interop.PowerPoint.Shape shape in slide.Shapes.Where(s => s.Table != null))
                {
                    // The top of each table plus the sum of its row heights must stay within the
                    // slide height.
                    Assert.True(shape.Top + shape.Table.Rows.Sum(r => r.Height) <= presentation.PageSetup.SlideHeight);
                }
            }
            // The presentation is closed before Dispose deletes the directory.
            presentation.Close();
        }

        [Fact]
        public void WordSimpleListWithTaskSheetsAddsATaskTablePerCriterionWithMatches()
        {
            IOutputRenderer driver = Render("Word", MakeOutput(ReportTypeIds.SimpleListId), out bool rendered);

            Assert.True(rendered, driver.LastError);
            string[] alpha = File.ReadAllLines(OutputFile(driver, Alpha));
            string[] beta = File.ReadAllLines(OutputFile(driver, Beta));
            // Alpha matches tasks only in the first criterion, so it gets one task table; beta has
            // matches in both criteria and gets two.
            Assert.Equal(1, alpha.Count(l => l.StartsWith("|Unique ID|Name|")));
            Assert.Equal(2, beta.Count(l => l.StartsWith("|Unique ID|Name|")));
            // Beta's row for the second criterion links to "#table2", the mark placed above that
            // criterion's task table.
            Assert.Contains(beta, l => l.StartsWith("|[" + Dangling + "](#table2)|"));
            // Two lines after the mark, just past the table's header line, comes the first task
            // row.
            Assert.StartsWith("|T2|Task T2|", beta[Array.IndexOf(beta, "#table2") + 2]);
        }

        [Theory]
        [MemberData(nameof(Drivers))]
        public void MatrixWritesEachFilesIntersectionsAndComparisonEachFilesValues(string driverName)
        {
            IOutputRenderer matrix = Render(driverName, MakeOutput(ReportTypeIds.MatrixId), out bool matrixRendered);
            IOutputRenderer comparison = Render(driverName, MakeOutput(ReportTypeIds.ComparisonId), out bool comparisonRendered);

            Assert.True(matrixRendered, matrix.LastError);
            Assert.True(comparisonRendered, comparison.LastError);
            // alpha: T1 in the first criterion only; beta: T1, T2 in the first, T2 in the second
            Assert.Equal(new double[] { 1, 0 }, Values(Rows(OutputFile(matrix, Alpha)), Unassigned));
            // Worked from the scores: alpha's first criterion meets itself in T1 (1) and the
            // second in nothing (0). Beta's first meets itself in T1 and T2 (2) and the second in
            // T2 (1). An intersection with no tasks is written as 0, not left empty.
            Assert.Equal(new double[] { 0, 0 }, Values(Rows(OutputFile(matrix, Alpha)), Dangling));
            Assert.Equal(new double[] { 2, 1 }, Values(Rows(OutputFile(matrix, Beta)), Unassigned));
            Assert.Equal(new double[] { 1, 1 }, Values(Rows(OutputFile(matrix, Beta)), Dangling));
            // The comparison writes one output for both files, named from the file names without
            // extensions joined by ", ".
            OutputDefinition both = comparison.FinalOutputs.Single();
            Assert.Equal("alpha, beta", both.DisplayName);
            List<string[]> compared = Rows(both.OutputFileName);
            Assert.Contains(compared, r => r.Contains("alpha.xml") && r.Contains("beta.xml"));
            // The comparison shows each file's raw counts: 3 and 5 for the first criterion, 0 and
            // 2 for the second.
            Assert.Equal(new double[] { 3, 5 }, Values(compared, Unassigned));
            Assert.Equal(new double[] { 0, 2 }, Values(compared, Dangling));
        }

        [Theory]
        [MemberData(nameof(Drivers))]
        public void RenderingFailsWithoutItemsOrTemplate(string driverName)
        {
            IOutputRenderer empty = Render(driverName, MakeOutput(ReportTypeIds.SimpleListId, false), out bool emptyRendered);
            // The template path does not exist, so rendering has to stop before any output is
            // written.
            IOutputRenderer missing = Render(driverName, MakeOutput(ReportTypeIds.SimpleListId), out bool missingRendered, "missing-template.dot");

            Assert.False(emptyRendered);
            Assert.Equal("No report items to generate", empty.LastError);
            Assert.False(missingRendered);
            Assert.StartsWith("Unable to locate template file", missing.LastError);
        }

        [Fact]
        public void ExcelWritesTheReportOnTheConfiguredSheet()
        {
            string template = Path.Combine(outputDirectory, "Scores.xls");
            // A copy of the default Excel template is made with its "[Sheet1]" section header
            // renamed, and SheetName points the renderer at the renamed section.
            File.WriteAllText(template, File.ReadAllText(new ExcelGraphicsDriver().GetDefaultSettings(ReportTypeIds.SimpleListId)["TemplateFile"]).Replace("[Sheet1]", "[Scores]"));
            IOutputRenderer driver = Render("Excel", MakeOutput(ReportTypeIds.SimpleListId), out bool rendered, template, "Scores");

            Assert.True(rendered, driver.LastError);
            string[] lines = File.ReadAllLines(OutputFile(driver, Alpha));
            // The lines from "[Scores]" up to any "[Sheet1]" must hold the project set in cell B2.
            Assert.Contains("B2\tSet A", lines.SkipWhile(l => l != "[Scores]").TakeWhile(l => l != "[Sheet1]"));
            Assert.DoesNotContain("[Sheet1]", lines);
        }

        [Fact]
        public void PowerPointRendersOn2007OrLater()
        {
            // The cast to the application class is there so the test can set Version, which
            // decides whether rendering is allowed.
            var powerPoint = (Microsoft.Office.Interop.PowerPoint.ApplicationClass)OfficeUtils.GetPowerPointInstance();
            try
            {
                powerPoint.Version = "16.0";
                IOutputRenderer later = Render("PowerPoint", MakeOutput(ReportTypeIds.SimpleListId), out bool laterRendered);
                powerPoint.Version = "11.0";
                IOutputRenderer earlier = Render("PowerPoint", MakeOutput(ReportTypeIds.SimpleListId), out bool earlierRendered);

                Assert.True(laterRendered, later.LastError);
                Assert.False(earlierRendered);
                Assert.StartsWith("SPA requires Microsoft PowerPoint 2007 or later", earlier.LastError);
            }
            finally
            {
                // The version is reset even when an assertion fails, so later tests using the same
                // instance do not see 11.0.
                powerPoint.Version = "12.0";
            }
        }

        [Fact]
        public void FieldTextsFollowTheScoreType()
        {
            ReportOutputItem item = MakeOutput(ReportTypeIds.SimpleListId).OutputItems[0];
            Score score = item.Score[Beta];
            score.Percent = 33.333f;

            // A percent score is written with one decimal through "f1", and the expected text is
            // formatted the same way. Field names are matched without regard to case.
            Assert.Equal(33.333f.ToString("f1"), RendererCommon.GetFieldText("Score", InternalReportType.Simple, item, Beta));
            item.Criteria.ScoreType = ScoreType.RawCount;
            // A raw-count score shows Matched (2), a full-count score shows Raw (5), and count
            // always shows Matched.
            Assert.Equal("2", RendererCommon.GetFieldText("score", InternalReportType.Simple, item, Beta));
            item.Criteria.ScoreType = ScoreType.FullCount;
            Assert.Equal("5", RendererCommon.GetFieldText("score", InternalReportType.Simple, item, Beta));
            Assert.Equal("2", RendererCommon.GetFieldText("count", InternalReportType.Simple, item, Beta));
            // Under the matrix type, a name field gives an empty string, while count throws
            // NotSupportedException; under the simple type an unknown field also gives an empty
            // string.
            Assert.Equal("", RendererCommon.GetFieldText("name", InternalReportType.Matrix, item, Beta));
            Assert.Equal("", RendererCommon.GetFieldText("unknown", InternalReportType.Simple, item, Beta));
            Assert.Throws<NotSupportedException>(() => RendererCommon.GetFieldText("count", InternalReportType.Matrix, item, Beta));
            // The project set comes from the file key alone, so no item is needed.
            Assert.Equal("Set A", RendererCommon.GetSingleFieldText("projectset", InternalReportType.Simple, null, Beta));
        }

        [Fact]
        public void PluginManagerFindsTheFourRenderersById()
        {
            // The manager is one shared instance, and each renderer is found by its braced ID
            // string.
            OutputRendererPluginManager manager = OutputRendererPluginManager.Instance;

            Assert.IsType<WordDriver>(manager.GetOutputRenderer("{6C818566-AED2-43eb-B7ED-43518425623C}"));
            Assert.IsType<ExcelGraphicsDriver>(manager.GetOutputRenderer("{50B01824-30A3-453c-8E3B-B6A9690840F9}"));
            Assert.IsType<PowerPointDriver>(manager.GetOutputRenderer("{92E010F0-5618-4c00-B5B4-39D58A4E1894}"));
            Assert.IsType<HTMLDriver>(manager.GetOutputRenderer("{6F7CCEF9-C347-4e4a-9009-1C9F2D3470CF}"));
        }
    }
}
