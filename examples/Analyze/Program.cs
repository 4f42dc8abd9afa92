/*
 * Runs one report from the command line. It looks up the named report and renderer among the
 * loaded plug-ins, checks that the report supports that renderer, and extracts the tasks of each
 * project file given. Every criteria plug-in is then run against each file's tasks, and its scores
 * go both into a per-file list and into one row of a ReportOutput. The report runs on both; then
 * it either shows its own Word documents, which are saved into the output directory, or hands the
 * ReportOutput to the chosen renderer. Exit code 0 means success, 2 too few arguments, and 1 any
 * other failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PluginManager;
using SPACommon;
using SPACommon.Objects;
using SPAInternal;
using SPAInternal.Objects;
using Word = Microsoft.Office.Interop.Word;

namespace Analyze
{
    /// <summary>
    /// The host's part: scores project files with every criteria plug-in and renders a report.
    /// Usage: Analyze "report name" "renderer name" outputDirectory project.xml...
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            // Report, renderer, output directory and at least one project file are all required,
            // so four arguments is the minimum.
            if (args.Length < 4)
            {
                Console.Error.WriteLine("Usage: Analyze \"<report name>\" \"<renderer name>\" <output dir> <project.xml>...");
                return 2;
            }

            // Names must match exactly, case included, and the first plug-in with that name is
            // used when two share it.
            ISPAReport report = ReportPluginManager.Instance.GetReportList().FirstOrDefault(r => r.ReportName == args[0]);
            if (report == null)
            {
                return Fail("Unknown report: " + args[0] + ". Reports: " + string.Join(", ", ReportPluginManager.Instance.GetReportList().Select(r => r.ReportName)));
            }
            IOutputRenderer renderer = OutputRendererPluginManager.Instance.GetOutputRendererList().FirstOrDefault(r => r.RendererName == args[1]);
            if (renderer == null)
            {
                return Fail("Unknown renderer: " + args[1] + ". Renderers: " + string.Join(", ", OutputRendererPluginManager.Instance.GetOutputRendererList().Select(r => r.RendererName)));
            }
            // The check is by the renderer's Id, not its name, so a renderer whose Id is missing
            // from SupportedRenderers is refused.
            if (!report.SupportedRenderers.Contains(renderer.Id))
            {
                return Fail("The " + report.ReportName + " report does not support the " + renderer.RendererName + " renderer");
            }
            string outputDirectory = Path.GetFullPath(args[2]);
            // Creates the directory and any missing parents; an existing directory is left as it
            // is.
            Directory.CreateDirectory(outputDirectory);

            // the project set of the files
            ProjectSetItem projectSet = new ProjectSetItem() { Name = "Analyze", ProjectSetType = ProjectSetType.MicrosoftProject };
            // Every argument after the third is a project file, made absolute against the current
            // directory before extraction.
            foreach (string file in args.Skip(3))
            {
                projectSet.ProjectFiles.Add(new ProjectFileSet() { FileName = Path.GetFullPath(file) });
            }

            TaskAbstracter abstracter = new TaskAbstracter();
            var tasksByFile = new Dictionary<ExtractedTaskInformation, List<IBelrovelTask>>();
            var projectInfo = new Dictionary<string, ProjectInformation>();
            // On failure, all errors are printed before all warnings, one per line.
            if (!abstracter.ExtractTasks(tasksByFile, projectInfo, new List<ProjectSetItem>() { projectSet }))
            {
                return Fail(string.Join(Environment.NewLine, abstracter.ErrorList.Concat(abstracter.WarningList)));
            }

            // score each file with every criteria plug-in
            ReportOutput reportOutput = new ReportOutput()
            {
                ReportTypeId = report.Id, ReportName = report.ReportName, RunDate = DateTime.Now,
                ProjectKeys = tasksByFile.Keys.ToList(), Tasks = new List<BelrovelTaskBase>()
            };
            // The per-file list of scores, in the order the criteria ran; RunReport takes it
            // alongside tasksByFile.
            var scores = new Dictionary<ExtractedTaskInformation, List<Score>>();
            // Criteria plug-ins are loaded here directly, not through a plug-in manager, and each
            // runs with its default scoring only.
            List<ISPACriteria> criteriaList = new PluginLoader().GetPluginList<ISPACriteria>(typeof(ISPACriteria));
            foreach (ISPACriteria criteria in criteriaList)
            {
                ScoringStructure scoring = criteria.GetDefaultScoring();
                // Row and column both take the next 1-based position, so the nth criterion sits at
                // (n, n).
                ReportOutputItem item = new ReportOutputItem()
                {
                    RowNumber = reportOutput.OutputItems.Count + 1, ColumnNumber = reportOutput.OutputItems.Count + 1,
                    Score = new SerializableDictionary<ExtractedTaskInformation, Score>(),
                    Criteria = new Criteria()
                    {
                        Name = criteria.CriteriaName(), Description = criteria.Description(), FilterId = criteria.id(), ScoreType = criteria.CriteriaScoreType(),
                        Grading = scoring.GradeType, LeftValue = scoring.Left, MiddleValue = scoring.Middle, EndValue = scoring.Right, ScoreColorCount = scoring.ColorCount
                    }
                };
                foreach (ExtractedTaskInformation key in tasksByFile.Keys)
                {
                    List<IBelrovelTask> tasks = tasksByFile[key];
                    // projectInfo is keyed by each extracted key's file name; a key whose file
                    // name has no entry throws KeyNotFoundException here.
                    double dayDuration = projectInfo[key.FileName].DayDuration;
                    // The same criteria object is reused for every file, so its getters below hold
                    // only this file's results. A failure on any file stops the whole run.
                    if (!criteria.PerformCalculation(tasks, projectInfo[key.FileName]))
                    {
                        return Fail(criteria.CriteriaName() + ": " + criteria.LastError());
                    }
                    // Percent is matched over total: 3 matched of 12 gives 25. A total of 0 gives
                    // 0 rather than a division by zero.
                    Score score = new Score()
                    {
                        CriteriaId = criteria.id(), Raw = criteria.GetScore(), Matched = criteria.GetMatched(),
                        Percent = criteria.GetTotal() > 0 ? criteria.GetMatched() * 100f / criteria.GetTotal() : 0,
                        MatchedIds = criteria.GetMarkedTasks().ToList(), PrerequisitesSatisfied = true
                    };
                    // MatchedTasks follows the order of the file's task list, not the order of
                    // MatchedIds.
                    score.MatchedTasks = tasks.Where(t => score.MatchedIds.Contains(t.UniqueID)).Select(t => TaskInformation.FromTask(t, dayDuration)).ToList();
                    item.Score.Add(key, score);
                    item.FullScoresByProject[key] = new List<Score>() { score };
                    // The first criterion creates each file's list; later criteria append to it,
                    // which keeps the criteria order.
                    if (!scores.ContainsKey(key))
                    {
                        scores.Add(key, new List<Score>());
                    }
                    scores[key].Add(score);
                    Console.WriteLine("{0}: {1} = {2} ({3})", Path.GetFileName(key.FileName), item.Criteria.Name,
                        ScoringHelper.GetScoringValue(item.Criteria, score), ScoringHelper.GetScoreColor(item.Criteria, score).Name);
                }
                reportOutput.OutputItems.Add(item);
            }
            // Tasks of every file go into one list, keeping only BelrovelTaskBase instances.
            // StatusDate ends as the first task's status date of the last non-empty file.
            foreach (List<IBelrovelTask> tasks in tasksByFile.Values)
            {
                reportOutput.Tasks.AddRange(tasks.OfType<BelrovelTaskBase>());
                reportOutput.StatusDate = tasks.Count > 0 ? tasks[0].StatusDate : reportOutput.StatusDate;
            }
            reportOutput.TotalTasks = reportOutput.Tasks.Count;
            reportOutput.SummaryTasks = reportOutput.Tasks.Count(t => t.Summary);
            reportOutput.NonSummaryTasks = reportOutput.TotalTasks - reportOutput.SummaryTasks;

            // RunReport gets the per-file scores built above and the same reportOutput, which the
            // renderer path below reads afterwards.
            if (!report.RunReport(tasksByFile, scores, reportOutput))
            {
                return Fail(report.LastError);
            }
            if (report.BuiltInRenderer)
            {
                // the report shows its documents in Word, one per file, opened last; save each there, as the user does
                if (!report.DisplayReport())
                {
                    return Fail(report.LastError);
                }
                Word.Documents documents = OfficeUtils.GetWordInstance().Documents;
                // The report's documents are taken to be the last ones opened. With 5 documents
                // open and 2 outputs, index starts at 3 and ++index saves documents 4 and 5, since
                // Word's collection starts at 1.
                int index = documents.Count - report.FinalOutputs.Count;
                // Type.Missing for each optional SaveAs argument lets Word use its defaults.
                object m = Type.Missing;
                foreach (OutputDefinition output in report.FinalOutputs)
                {
                    // The saved path is also stored on the output, so ListOutputs prints it.
                    object fileName = output.OutputFileName = Path.Combine(outputDirectory, report.ReportName + " - " + output.DisplayName + ".doc");
                    documents[++index].SaveAs(ref fileName, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m);
                }
                return ListOutputs(report.FinalOutputs);
            }

            // Settings start from the renderer's defaults for this report; only OutputDirectory is
            // overridden.
            Dictionary<string, string> settings = renderer.GetDefaultSettings(report.Id);
            settings["OutputDirectory"] = outputDirectory;
            try
            {
                // RenderOutput runs only when Initialize succeeds; either failure reports the
                // renderer's LastError.
                if (!renderer.Initialize(settings) || !renderer.RenderOutput(reportOutput, new FinalReportOutputInformation()))
                {
                    return Fail(renderer.RendererName + ": " + renderer.LastError);
                }
            }
            catch (TypeLoadException ex)
            {
                // a renderer built on WPF cannot run where WPF is not installed
                return Fail(renderer.RendererName + " cannot run here: " + ex.Message);
            }
            return ListOutputs(renderer.FinalOutputs);
        }

        /// <summary>
        /// Prints each output's file path, or its display name when it has no file, and always
        /// gives the success code.
        /// </summary>
        private static int ListOutputs(List<OutputDefinition> outputs)
        {
            foreach (OutputDefinition output in outputs)
            {
                Console.WriteLine(output.HasOutputFile ? "Output file: " + output.OutputFileName : "Output display: " + output.DisplayName);
            }
            return 0;
        }

        /// <summary>
        /// Writes to standard error and gives exit code 1 for Main to return.
        /// </summary>
        private static int Fail(string error)
        {
            Console.Error.WriteLine("Error: " + error);
            return 1;
        }
    }
}
