/*
 * Tests the report catalogue and the Hard Constraints report by building tasks in memory, running
 * the report, then reading back the Word document it leaves open. Task derives every field of a
 * task from one number. Run passes the tasks with an empty score map. LastDocument saves the
 * newest Word document to a temporary file and returns its text from the project file heading on.
 * Each expected document must be read right after the run that produced it, since LastDocument
 * takes whichever document Word opened last.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Reports;
using SPACommon;
using SPACommon.Objects;
using SPAInternal;
using SPAInternal.Objects;
using SPATasks;
using Xunit;
using Word = Microsoft.Office.Interop.Word;

namespace SPA.Tests
{
    /// <summary>
    /// The report catalogue and the Hard Constraints report; one running Word, so these run with the other Office tests.
    /// </summary>
    [Collection("Office")]
    public class ReportsTests
    {
        /// <summary>
        /// Every task gets this status date, and the expected heading prints it with
        /// ToShortDateString, so the check follows the machine's culture.
        /// </summary>
        private static readonly DateTime statusDate = new DateTime(2024, 1, 22);

        /// <summary>
        /// For id 4 and "Plan.xml" this gives ID "4" and UniqueID "Plan.xml|104", with start and
        /// finish on day 4 of two consecutive months; the expected tables show only the 104 after
        /// the bar.
        /// </summary>
        private static IBelrovelTask Task(string file, int id, string name, ConstraintType constraint)
        {
            return new MSProjectTask { ID = id.ToString(), UniqueID = file + "|" + (id + 100), Name = name, ConstraintType = constraint,
                Start = new DateTime(2024, 2, id), Finish = new DateTime(2024, 3, id), StatusDate = statusDate };
        }

        /// <summary>
        /// The third argument is null; the result is RunReport's success flag, and LastError holds
        /// the reason when it is false.
        /// </summary>
        private static bool Run(HardContraintsReport report, Dictionary<ExtractedTaskInformation, List<IBelrovelTask>> tasks)
        {
            return report.RunReport(tasks, new Dictionary<ExtractedTaskInformation, List<Score>>(), null);
        }

        /// <summary>
        /// The lines, from the project file name on, of the Word document opened last, saved in the stand-in's text form.
        /// </summary>
        private static List<string> LastDocument()
        {
            // The last entry in Word's document collection is taken as the one the report just
            // created.
            Word.Document doc = OfficeUtils.GetWordInstance().Documents.Last();
            // A new GUID name per call keeps repeated reads apart; SaveAs takes its arguments by
            // ref as objects, so the path and Type.Missing are held in object locals.
            object fileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".doc");
            object m = Type.Missing;
            // Every optional parameter is passed as Type.Missing so Word applies its own defaults.
            doc.SaveAs(ref fileName, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m);
            string[] lines = File.ReadAllLines((string)fileName);
            // The temporary copy is removed as soon as its lines are read.
            File.Delete((string)fileName);
            // Lines before the project file heading are dropped, so the expected arrays start at
            // that heading.
            return lines.SkipWhile(l => !l.StartsWith("Project Filename:")).ToList();
        }

        [Fact]
        public void ReportPluginManager_ListsTheFiveReportsAndFindsEachById()
        {
            List<ISPAReport> reports = ReportPluginManager.Instance.GetReportList();

            // Names are sorted, so the catalogue's order does not matter.
            Assert.Equal(new[] { "Comparison", "Hard Constraints Report", "Matrix", "Scorecard", "Simple List" }, reports.Select(r => r.ReportName).OrderBy(n => n));
            // GetReport must hand back the very object in the list, while GetReportInstance only
            // has to give an object of the same type.
            Assert.All(reports, r => Assert.Same(r, ReportPluginManager.Instance.GetReport(r.Id)));
            Assert.All(reports, r => Assert.IsType(r.GetType(), ReportPluginManager.Instance.GetReportInstance(r.Id)));
        }

        [Fact]
        public void HardConstraintsReport_WritesTheSummaryAndALinkedTableOfEachConstraintsTasks()
        {
            string file = "Plan.xml";
            // Kick-off (AsSoonAsPossible) and Testing (StartNoEarlierThan) are not among the four
            // constraints in the expected summary; FinishNoLaterThan has two tasks so its count is
            // 2.
            var tasks = new List<IBelrovelTask>
            {
                Task(file, 1, "Kick-off", ConstraintType.AsSoonAsPossible), Task(file, 2, "Handover", ConstraintType.MandatoryFinish),
                Task(file, 3, "Audit", ConstraintType.MandatoryStart), Task(file, 4, "Review", ConstraintType.StartNoLaterThan),
                Task(file, 5, "Sign-off", ConstraintType.FinishNoLaterThan), Task(file, 6, "Launch", ConstraintType.FinishNoLaterThan),
                Task(file, 7, "Testing", ConstraintType.StartNoEarlierThan)
            };
            // Created through the plugin manager by id, so the lookup is exercised as well as the
            // report.
            var report = (HardContraintsReport)ReportPluginManager.Instance.GetReportInstance("{08BFEAF5-42F8-417f-89F9-E2ADED28D437}");

            // LastError becomes the failure message if the run fails.
            Assert.True(Run(report, new Dictionary<ExtractedTaskInformation, List<IBelrovelTask>> { { new ExtractedTaskInformation { FileName = file }, tasks } }), report.LastError);

            OutputDefinition output = report.FinalOutputs.Single();
            // The display name is the file name without its extension, while the input name keeps
            // it.
            Assert.Equal(new object[] { "Plan", file, "internal", true }, new object[] { output.DisplayName, output.InputName, output.OutputFileName, output.HasOutputFile });
            Func<int, DateTime> start = id => new DateTime(2024, 2, id);
            Func<int, DateTime> finish = id => new DateTime(2024, 3, id);
            // The expected summary links each count to an anchor, table1 to table4, in the order
            // Must Finish On, Must Start On, Start No Later Than, Finish No Later Than; each
            // detail page begins with a form feed. The finish-type tables show the finish date and
            // the start-type tables the start date, e.g. Audit (id 3) shows the start date built
            // from 3. The two Finish No Later Than rows keep their input order.
            Assert.Equal(new[]
            {
                "Project Filename: Plan.xml", "Project Status Date:" + statusDate.ToShortDateString(), "",
                "|Hard Constraint|Tasks|", "|Must Finish On (Date)|[1](#table1)|", "|Must Start On (Date)|[1](#table2)|",
                "|Start No Later Than (Date)|[1](#table3)|", "|Finish No Later Than (Date)|[2](#table4)|",
                "\f", "Must Finish On (Date)", "#table1", "|Task|ID|Unique ID|Must Finish On (Date)|", "|Handover|2|102|" + finish(2).ToShortDateString() + "|",
                "\f", "Must Start On (Date)", "#table2", "|Task|ID|Unique ID|Must Start On (Date)|", "|Audit|3|103|" + start(3).ToShortDateString() + "|",
                "\f", "Start No Later Than (Date)", "#table3", "|Task|ID|Unique ID|Start No Later Than (Date)|", "|Review|4|104|" + start(4).ToShortDateString() + "|",
                "\f", "Finish No Later Than (Date)", "#table4", "|Task|ID|Unique ID|Finish No Later Than (Date)|",
                "|Sign-off|5|105|" + finish(5).ToShortDateString() + "|", "|Launch|6|106|" + finish(6).ToShortDateString() + "|", ""
            }, LastDocument());
        }

        [Fact]
        public void HardConstraintsReport_LabelsEachFilesDocumentCountsAConstraintWithoutTasksAndReportsErrors()
        {
            var report = new HardContraintsReport();
            // A has one Must Start On task; B has only an AsSoonAsPossible task, so B's document
            // has nothing to list.
            var tasks = new Dictionary<ExtractedTaskInformation, List<IBelrovelTask>>
            {
                { new ExtractedTaskInformation { FileName = "A.xml" }, new List<IBelrovelTask> { Task("A.xml", 1, "Audit", ConstraintType.MandatoryStart) } },
                { new ExtractedTaskInformation { FileName = "B.xml" }, new List<IBelrovelTask> { Task("B.xml", 2, "Kick-off", ConstraintType.AsSoonAsPossible) } }
            };

            Assert.True(Run(report, tasks), report.LastError);
            // One output per file, in the dictionary's order.
            Assert.Equal(new[] { "A", "B" }, report.FinalOutputs.Select(o => o.DisplayName));
            // B's document is the one opened last; its counts are all 0, shown without links, and
            // no detail pages follow.
            Assert.Equal(new[] { "Project Filename: B.xml", "Project Status Date:" + statusDate.ToShortDateString(), "",
                "|Hard Constraint|Tasks|", "|Must Finish On (Date)|0|", "|Must Start On (Date)|0|", "|Start No Later Than (Date)|0|", "|Finish No Later Than (Date)|0|", "" },
                LastDocument());
            // A second run on the same instance still gives two outputs, not four.
            Assert.True(Run(report, tasks), report.LastError);
            Assert.Equal(new[] { "A", "B" }, report.FinalOutputs.Select(o => o.DisplayName));

            report = new HardContraintsReport();
            // An empty dictionary must fail with this exact message.
            Assert.False(Run(report, new Dictionary<ExtractedTaskInformation, List<IBelrovelTask>>()));
            Assert.Equal("No tasks to analyze", report.LastError);
            // This task has no file prefix in its unique id and no start, finish or status date
            // set.
            var withoutFile = new MSProjectTask { ID = "1", UniqueID = "101", Name = "Audit", ConstraintType = ConstraintType.MandatoryStart };
            Assert.False(Run(report, new Dictionary<ExtractedTaskInformation, List<IBelrovelTask>> { { new ExtractedTaskInformation { FileName = "C.xml" }, new List<IBelrovelTask> { withoutFile } } }));
            Assert.True(report.HadError);
        }
    }
}
