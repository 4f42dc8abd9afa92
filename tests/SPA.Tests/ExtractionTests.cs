/*
 * Extracts tasks from single-file Microsoft Project sets in the Data folder through TaskAbstracter
 * and checks the converted tasks, the project information, prefiltering and failure reporting.
 * Extract wraps one file in a one-set list and hands back the abstracter, the file's task list and
 * its ProjectInformation, so the abstracter's ErrorList can serve as an assertion message. The
 * last test skips extraction: it opens the sample in the running Project application and drives
 * the prefilter and a task provider against it, reading what survives through Project's selection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SPACommon;
using SPACommon.Objects;
using SPAInternal;
using SPAInternal.Objects;
using Xunit;

namespace SPA.Tests
{
    /// <summary>
    /// Task extraction through the Microsoft Project stand-in; one running Project, so these run one at a time.
    /// </summary>
    [Collection("Microsoft Project")]
    public class ExtractionTests
    {
        private static string Data(string name)
        {
            return Path.Combine(AppContext.BaseDirectory, "Data", name);
        }

        /// <summary>
        /// The return value is ExtractTasks' result. tasks is null when no task list was added, and
        /// info keeps its default when no project information was stored under the file name.
        /// </summary>
        private static bool Extract(ProjectFileSet file, out TaskAbstracter abstracter, out List<IBelrovelTask> tasks, out ProjectInformation info)
        {
            ProjectSetItem set = new ProjectSetItem { Name = "Set", ProjectSetType = ProjectSetType.MicrosoftProject };
            set.ProjectFiles.Add(file);
            var tasksByFile = new Dictionary<ExtractedTaskInformation, List<IBelrovelTask>>();
            var projectInfo = new Dictionary<string, ProjectInformation>();
            abstracter = new TaskAbstracter();
            bool result = abstracter.ExtractTasks(tasksByFile, projectInfo, new List<ProjectSetItem> { set });
            // A single file yields at most one task list, so the first value is the whole result.
            tasks = tasksByFile.Values.FirstOrDefault();
            projectInfo.TryGetValue(file.FileName, out info);
            return result;
        }

        [Fact]
        public void ExtractTasks_ConvertsEachTaskOfTheSample()
        {
            string file = Data("sample.xml");
            // The error list becomes the assertion message, so a failed extraction shows its
            // reasons.
            Assert.True(Extract(new ProjectFileSet { FileName = file }, out var abstracter, out var tasks, out var info), string.Join("\n", abstracter.ErrorList));

            Assert.Equal(8, info.DayDuration);
            // Unique IDs are the full file path, "|", and the task number, here 1 to 8 in order.
            Assert.Equal(Enumerable.Range(1, 8).Select(i => file + "|" + i), tasks.Select(t => t.UniqueID));
            Assert.All(tasks, t => Assert.Equal(new DateTime(2024, 1, 22, 17, 0, 0), t.StatusDate));

            IBelrovelTask coding = tasks[4];
            Assert.Equal("Coding", coding.Name);
            Assert.Equal(new DateTime(2024, 1, 17, 8, 0, 0), coding.Start);
            Assert.Equal(new DateTime(2024, 1, 30, 17, 0, 0), coding.Finish);
            // Duration is kept in minutes: ten 8-hour working days from start to finish make 80
            // hours.
            Assert.Equal(80 * 60, coding.Duration);
            Assert.Equal("Alice,Bob", coding.ResourceNames);
            // Predecessor strings keep Project's text form, with the link type and lag, for the
            // tasks at indexes 2, 4, 5, 6 and 7.
            Assert.Equal(new[] { "2", "3SS+2 days", "5FF-1 day", "6FS+4 hrs", "7SF" }, new[] { 2, 4, 5, 6, 7 }.Select(i => tasks[i].Predecessors));
            Assert.Equal(new[] { ConstraintType.MandatoryStart, ConstraintType.StartNoLaterThan, ConstraintType.MandatoryFinish, ConstraintType.FinishNoLaterThan },
                new[] { 2, 5, 6, 7 }.Select(i => tasks[i].ConstraintType));
            Assert.Equal(100, tasks[1].PercentComplete);
            Assert.True(tasks[0].Summary);
            Assert.Equal(new[] { "Requirements", "Architecture" }, tasks[0].OutlineChildren.Select(t => t.Name));
        }

        [Fact]
        public void ExtractTasks_QuickPrefilterLimitsTheTasks()
        {
            // A quick filter of Duration > 5 is set up as field name, operator and value.
            var file = new ProjectFileSet { FileName = Data("sample.xml"), UsingPrefilter = true, UseQuickFilter = true, QuickFilterName = "Duration", OperatorType = ">", QuickFilterValue = "5" };
            Assert.True(Extract(file, out var abstracter, out var tasks, out _), string.Join("\n", abstracter.ErrorList));

            // Only three tasks pass the filter. A summary's OutlineChildren lists only the
            // children that also passed, so Design ends up with none and Build keeps just Coding.
            Assert.Equal(new[] { "Design", "Build", "Coding" }, tasks.Select(t => t.Name));
            Assert.Empty(tasks[0].OutlineChildren);
            Assert.Equal(new[] { "Coding" }, tasks[1].OutlineChildren.Select(t => t.Name));
        }

        [Fact]
        public void ExtractTasks_FailsOnAnUnknownFilterFieldOrAnUnreadableFile()
        {
            // An unknown field fails the whole extraction with exactly one error, and that error
            // names the field.
            var badField = new ProjectFileSet { FileName = Data("sample.xml"), UsingPrefilter = true, UseQuickFilter = true, QuickFilterName = "Colour", OperatorType = "=", QuickFilterValue = "Red" };
            Assert.False(Extract(badField, out var abstracter, out _, out _));
            Assert.Contains("Colour", abstracter.ErrorList.Single());

            // For a file that cannot be read, no task list is added, so tasks comes back null.
            Assert.False(Extract(new ProjectFileSet { FileName = Data("unreadable.xml") }, out abstracter, out var tasks, out _));
            Assert.Contains("unreadable.xml", abstracter.ErrorList.Single());
            Assert.Null(tasks);
        }

        // a task provider of another scheduling tool
        private class OtherTaskProvider : ITaskProvider
        {
            /// <summary>
            /// Every operation of this provider reports failure, so the prefilter below can only
            /// succeed by passing it over for Project's own provider.
            /// </summary>
            public string Id { get { return "other"; } }
            public string LastError { get { return ""; } }
            public bool RunFilter(string filterName) { return false; }
            public bool RunCustomFilter(List<string> arguments) { return false; }
            public bool PerformFilterOnTasks(List<string> uniqueIds) { return false; }
        }

        [Fact]
        public void TaskProvider_FiltersTheOpenProject()
        {
            // The returned list is changed in place below and restored in finally, so other tests
            // see the original order.
            List<ITaskProvider> providers = TaskProviderPluginManager.Instance.GetTaskProviderList();
            ITaskProvider provider = providers.Single(p => p.Id == "E42E8CE9-86BB-4e9a-9241-A5DA8D04CCD7");
            // Project is launched and the sample is opened directly, outside TaskAbstracter.
            // TryOpenFile returns an empty string when the file opened.
            var app = new pculib.PCUtil().LaunchProject();
            string file = Data("sample.xml");
            Assert.Equal("", pculib.ProjectUtils.TryOpenFile(app, file, false));

            // the prefilter runs through Project's provider, found after another one
            providers.Insert(0, new OtherTaskProvider());
            try
            {
                TaskAbstracter abstracter = new TaskAbstracter();
                // The custom filter's arguments are field, operator and value.
                Assert.True(abstracter.RunPrefilter(true, new List<string> { "Text1", "equals", "LOE" }, ProjectSetType.MicrosoftProject), string.Join("\n", abstracter.ErrorList));
            }
            finally
            {
                providers.RemoveAt(0);
            }
            // SelectAll selects only the tasks the filter left visible, so the selection shows the
            // filter's result: just Documentation.
            app.SelectAll();
            Assert.Equal(new[] { "Documentation" }, app.ActiveSelection.Tasks.Cast<Microsoft.Office.Interop.MSProject.Task>().Select(t => t.Name));

            // PerformFilterOnTasks takes unique IDs in the same path-and-number form the
            // extraction produces; tasks 2 and 7 are Requirements and Release.
            Assert.True(provider.PerformFilterOnTasks(new List<string> { file + "|2", file + "|7" }), provider.LastError);
            app.SelectAll();
            Assert.Equal(new[] { "Requirements", "Release" }, app.ActiveSelection.Tasks.Cast<Microsoft.Office.Interop.MSProject.Task>().Select(t => t.Name));

            // An unknown filter name returns false and puts the name into LastError.
            Assert.False(provider.RunFilter("No Such Filter"));
            Assert.Contains("No Such Filter", provider.LastError);
        }
    }
}
