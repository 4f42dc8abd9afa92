/*
 * Tests the longest path and assessment tools against project files copied into a Data folder
 * beside the test assembly. RunWorker runs a piece of work on a BackgroundWorkerEx, waits for it
 * to complete and returns its result, failing on a timeout or an error. The tool objects are built
 * inside that work and given the worker, or given null and run directly on the test thread.
 * OpenProject launches Project and opens a file, and CriticalPath reads the project that is then
 * active. The collection attribute keeps these tests from running alongside others in it.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Office.Interop.MSProject;
using pculib;
using SPA.Tools;
using SPA.Tools.criticalpath;
using SPA.Tools.dcma;
using SPACommon.Metrics;
using SPAInternal;
using Xunit;

namespace SPA.Tests
{
    // The Longest Path and 14 point assessment cores, run on a BackgroundWorkerEx as the tools' windows run them
    [Collection("Microsoft Project")]
    public class ToolsTests
    {
        private static string DataFile(string name)
        {
            // Resolved from the assembly folder, so the current directory does not matter.
            return Path.Combine(AppContext.BaseDirectory, "Data", name);
        }

        private static object RunWorker(Func<BackgroundWorkerEx, object> work)
        {
            // Both progress reporting and cancellation are switched on for the tool's use.
            var worker = new BackgroundWorkerEx { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            // The event lets the test thread block until RunWorkerCompleted fires; after 30
            // seconds the wait returns false and the test fails instead of hanging.
            var done = new ManualResetEventSlim();
            RunWorkerCompletedEventArgs completed = null;
            // The work's return value becomes the worker's result.
            worker.DoWork += (sender, e) => e.Result = work(worker);
            // completed is set before the event is signalled, so it is filled in once Wait
            // returns.
            worker.RunWorkerCompleted += (sender, e) => { completed = e; done.Set(); };
            worker.RunWorkerAsync();
            Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
            // An exception in the work comes back in Error, and reading Result while Error is set
            // would throw, so it is checked first.
            Assert.Null(completed.Error);
            return completed.Result;
        }

        private static Application OpenProject(string name)
        {
            Application app = new PCUtil().LaunchProject();
            // An empty string means the file opened; any other text is shown as the failure.
            Assert.Equal("", app.TryOpenFile(DataFile(name)));
            return app;
        }

        private static string[] Names(CriticalPath cp, int path)
        {
            // Maps a path index to its task names in path order.
            return cp.taskListFromPath(cp.CriticalPaths[path]).Select(t => t.Name).ToArray();
        }

        private static int[] Uids(System.Collections.Generic.Dictionary<int, Task> tasks)
        {
            // Keys are sorted, so checks do not depend on the dictionary's order.
            return tasks.Keys.OrderBy(k => k).ToArray();
        }

        [Fact]
        public void LongestPath_TracesTheLongerChain_ToTheProjectEndAndToATask()
        {
            Application app = OpenProject("ToolsPath.xml");
            CriticalPath cp = null;
            int result = Convert.ToInt32(RunWorker(worker =>
            {
                cp = new CriticalPath(app.ActiveProject, Path.GetTempPath(), worker);
                // Over the whole project, the result is the number of longest paths found.
                return cp.calculatePath(Convert.ToDateTime(app.ActiveProject.Start), (DateTime)app.ActiveProject.Finish);
            }));

            // One path, Design, Build, Test, of 10 days.
            Assert.Equal(1, result);
            Assert.Equal(1L, cp.TotalPaths);
            Assert.Equal(new[] { "Design", "Build", "Test" }, Names(cp, 0));
            Assert.Equal(10f, cp.LongestPathLengthInDays);

            Task assemble = app.ActiveProject.Tasks.Cast<Task>().First(t => t.Name == "Assemble");
            // A new CriticalPath for each run; this one ends at Assemble.
            result = Convert.ToInt32(RunWorker(worker =>
            {
                cp = new CriticalPath(app.ActiveProject, Path.GetTempPath(), worker);
                return cp.calculatePath(Convert.ToDateTime(app.ActiveProject.Start), assemble);
            }));
            Assert.Equal(1, result);
            Assert.Equal(new[] { "Order parts", "Assemble" }, Names(cp, 0));
            Assert.Equal(8f, cp.LongestPathLengthInDays);
        }

        [Fact]
        public void LongestPath_ListsTiedPaths_AndFailsWithoutIncompleteTasks()
        {
            Application app = OpenProject("ToolsPath.xml");
            // A null worker: calculatePath runs directly on the test thread.
            var cp = new CriticalPath(app.ActiveProject, Path.GetTempPath(), null);
            DateTime start = Convert.ToDateTime(app.ActiveProject.Start);

            // ending on 10 Jan leaves out Test: Design-Build and Order parts-Assemble tie at 8 days
            Assert.Equal(2, cp.calculatePath(start, new DateTime(2024, 1, 10, 17, 0, 0)));
            // The last task of each tied path, sorted, tells the two paths apart.
            Assert.Equal(new[] { "Assemble", "Build" }, cp.CriticalPaths.Select(p => cp.taskListFromPath(p).Last().Name).OrderBy(n => n));
            Assert.Equal(8f, cp.LongestPathLengthInDays);

            Task kickOff = app.ActiveProject.Tasks.Cast<Task>().First(t => t.Name == "Kick-off");
            // Ending at Kick-off gives -1 with an error that mentions completion; ending a day
            // after the start also gives -1 with some error.
            Assert.Equal(-1, cp.calculatePath(start, kickOff));
            Assert.Contains("complete", cp.CalcError);
            Assert.Equal(-1, cp.calculatePath(start, start.AddDays(1)));
            Assert.NotEmpty(cp.CalcError);
        }

        private static DCMASettings Settings(MappingRelationship loe, string loeName)
        {
            // LOE is named either by a field or by a filter, and the other name is left empty;
            // with no planning period and an end of MaxValue no task is cut by date.
            return new DCMASettings
            {
                ProjectFileName = DataFile("ToolsDCMA.xml"),
                ApplicationFolder = Path.GetTempPath(),
                LOEMappingRelationship = loe,
                LOEFieldName = loe == MappingRelationship.Filter ? "" : loeName,
                LOEFieldValue = "",
                LOEFilterName = loe == MappingRelationship.Filter ? loeName : "",
                PlanningPeriod = DetailPlanningPeriod.NoPlanningPeriod,
                DetailPeriodEndDate = DateTime.MaxValue
            };
        }

        [Fact]
        public void DCMA_FlagsTheTasksOfEachMetric()
        {
            // Flag1 marks the LOE task.
            DCMASettings settings = Settings(MappingRelationship.FlagField, "Flag1");
            DCMATool tool = null;
            Assert.True((bool)RunWorker(worker =>
            {
                tool = new DCMATool(null, settings, worker);
                return tool.calculate();
            }));

            // tasks 1-9 (10 is LOE, 11 a milestone, 12 a summary); 1, 2, 9 complete; 1, 2, 3, 9 baselined to finish by the status date
            Assert.Equal(new[] { 9, 3, 6, 4, 5 }, new[] { tool.numTotalTasks(), tool.numCompleteTasks(), tool.numIncompleteTasks(), tool.numBaselineTasks(), tool.numTotalLinks() });
            Assert.Contains("1 Level of Effort task(s) left out.", tool.Messages);
            Assert.Equal(new[] { 6, 7 }, Uids(tool.MissingLogicTasks));
            // 2 of the 6 incomplete tasks, about 33.333, checked to 3 decimals.
            Assert.Equal(100.0 * 2 / 6, tool.MissingLogicScore, 3);
            Assert.Equal(new[] { 4 }, Uids(tool.HaveLeadTasks));
            Assert.Equal(new[] { 3 }, Uids(tool.HaveLagTasks));
            Assert.Equal(new[] { 1, 1 }, new[] { tool.numTotalLeads(), tool.numTotalLags() });
            // One lead and one lag out of 5 links give 20 percent each.
            Assert.Equal(new[] { 20f, 20f }, new[] { tool.HaveLeadScore, tool.HaveLagScore });
            Assert.Equal(new[] { 4, 6 }, Uids(tool.RelTypeTasks));
            Assert.Equal(new[] { 3, 1, 1, 0 }, new[] { "FS", "FF", "SS", "SF" }.Select(tool.getLinksByType));
            // FS is 3 of 5 links, 60 percent; FF plus SS is 2 of 5, 40 percent; SF is 0.
            Assert.Equal(new[] { 60f, 40f, 0f }, new[] { tool.FSScore, tool.FFSSScore, tool.SFScore });
            Assert.Equal(new[] { 5, 7 }, Uids(tool.HardConstraintTasks));
            Assert.Equal(new[] { 1, 0, 0, 1 }, new[] { "MSO", "MFO", "SNLT", "FNLT" }.Select(tool.getCountByConstraint));
            Assert.Equal(new[] { 6 }, Uids(tool.HighFloatTasks));
            Assert.Equal(new[] { 7 }, Uids(tool.NegativeFloatTasks));
            Assert.Equal(new[] { 5 }, Uids(tool.HighDurationTasks));
            Assert.Equal(new[] { 7 }, Uids(tool.InvalidForecastDatesTasks));
            Assert.Equal(new[] { 9 }, Uids(tool.InvalidActualDatesTasks));
            // 1 of 9 tasks, about 11.111.
            Assert.Equal(100.0 / 9, tool.InvalidActualDatesScore, 3);
            Assert.Equal(new[] { 4 }, Uids(tool.NoAssignedResourcesTasks));
            Assert.Equal(new[] { 2, 3, 9 }, Uids(tool.MissedTasks));
            // 3 of the 4 tasks baselined to finish by the status date, 75 percent.
            Assert.Equal(75f, tool.MissedTasksScore);

            // BEI: 3 complete / 4 due = 0.75; revised adds task 6 without a baseline finish: 3 / 5 = 0.6
            Assert.Equal(0.75, tool.TraditionalBEIScore, 3);
            Assert.Equal(0.6, tool.RevisedBEIScore, 3);
            Assert.Equal(new[] { 3 }, Uids(tool.TraditionalBEITasks));
            Assert.Equal(new[] { 3, 6 }, Uids(tool.RevisedBEITasks));

            // CPLI: Deploy finishes last (Fri 5 Apr); Mon 15 Jan 17:00 to then is 12 + 21 + 21 + 5 = 59 working days; its float is 5 days
            Assert.Equal("Deploy", tool.LatestFinishTask.Name);
            Assert.Equal(59.0, tool.CpliLengthInDays, 3);
            Assert.Equal(5.0, tool.CpliFloatInDays, 3);
            // (length + float) / length = 64 / 59, about 1.0847.
            Assert.Equal((59.0 + 5.0) / 59.0, tool.CpliScore, 4);
        }

        [Fact]
        public void DCMA_LeavesOutLOEAndTasksAfterThePlanningPeriod()
        {
            // LOE not identified: the management task counts (no logic, no resources, 100 days)
            var tool = new DCMATool(null, Settings(MappingRelationship.NotIdentified, ""), null);
            // Without LOE the count is 10, and task 10 joins the missing-logic and high-duration
            // lists.
            Assert.True(tool.calculate());
            Assert.Equal(10, tool.numTotalTasks());
            Assert.Equal(new[] { 6, 7, 10 }, Uids(tool.MissingLogicTasks));
            Assert.Equal(new[] { 5, 10 }, Uids(tool.HighDurationTasks));

            // LOE by a filter
            OpenProject("ToolsDCMA.xml").FilterEdit("Tools LOE", true, true, true, false, "", "Name", "", "contains", "Management", "And", false, false);
            tool = new DCMATool(null, Settings(MappingRelationship.Filter, "Tools LOE"), null);
            Assert.True(tool.calculate());
            Assert.Equal(9, tool.numTotalTasks());

            // detail planning period up to 1 Mar: Review (28 Mar) and Deploy (1 Apr) are left out, Document now finishes last
            DCMASettings settings = Settings(MappingRelationship.FlagField, "Flag1");
            // A custom end date brings in the detail planning period.
            settings.PlanningPeriod = DetailPlanningPeriod.CustomDateRange;
            settings.DetailPeriodEndDate = new DateTime(2024, 3, 1);
            tool = new DCMATool(null, settings, null);
            Assert.True(tool.calculate());
            Assert.Equal(7, tool.numTotalTasks());
            // The message must start with the count of tasks cut.
            Assert.Contains(tool.Messages, m => m.StartsWith("2 task(s) starting after the detail planning period"));
            Assert.Equal("Document", tool.LatestFinishTask.Name);

            settings.ProjectFileName = DataFile("NoSuchFile.xml");
            tool = new DCMATool(null, settings, null);
            // A missing file must make calculate fail with exactly one message.
            Assert.False(tool.calculate());
            Assert.Equal(1, tool.messageCount());
        }
    }
}
