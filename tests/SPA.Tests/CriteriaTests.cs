/*
 * Checks two criteria calculations and the predecessor parsing of TaskDependencyHelper on small
 * hand-built task lists. T builds each task on a minimal BelrovelTaskBase subclass, and Run
 * asserts that PerformCalculation returned true before the getters are read. A task's unique ID is
 * "f|" plus its ID, which is the key form every assertion uses.
 */
using System.Collections.Generic;
using SPACommon;
using SPACriteria;
using Xunit;

namespace SPA.Tests
{
    public class CriteriaTests
    {
        /// <summary>
        /// Only the abstract members are filled in: conversion always fails and Copy hands back the
        /// same instance, since none of these tests convert or copy tasks.
        /// </summary>
        private class TestTask : BelrovelTaskBase
        {
            public override bool CanConvert(object task) { return false; }
            public override bool Convert(object task, string fileName, Dictionary<string, string> filteredTasks) { return false; }
            public override IBelrovelTask Copy() { return this; }
        }

        /// <summary>
        /// External tasks get an "x" on their unique ID, so an external task and an internal task
        /// with the same ID stay distinct keys. Every task gets the same non-zero duration.
        /// </summary>
        private static IBelrovelTask T(string id, string preds = "", string resources = "", int percent = 0, bool summary = false, bool external = false)
        {
            return new TestTask { ID = id, UniqueID = "f|" + id + (external ? "x" : ""), Name = "T" + id, Predecessors = preds, ResourceNames = resources,
                PercentComplete = percent, Summary = summary, ExternalTask = external, Duration = 960 };
        }

        private static ISPACriteria Run(ISPACriteria criteria, List<IBelrovelTask> tasks)
        {
            // Every calculation gets the same project information, with a day length of 8.
            Assert.True(criteria.PerformCalculation(tasks, new ProjectInformation { DayDuration = 8 }));
            return criteria;
        }

        [Fact]
        public void AssignedResourceTasks_PercentOfIncompleteTasksWithoutResources()
        {
            // Summary task 1 and the completed task 4 are left out, which leaves 2, 3, 5 and 6 for
            // a total of 4. Of these, 3 and 6 have no resources, so 2 of 4 gives 50.
            var criteria = Run(new AssignedResourceTasks(), new List<IBelrovelTask>
            {
                T("1", summary: true), T("2", resources: "Ann"), T("3"), T("4", percent: 100), T("5", resources: "Bob"), T("6")
            });

            Assert.Equal(2, criteria.GetMatched());
            Assert.Equal(4, criteria.GetTotal());
            Assert.Equal(50f, criteria.GetScore());
            Assert.Equal(new List<string> { "f|3", "f|6" }, criteria.GetMarkedTasks());
        }

        [Fact]
        public void DanglingActivities_FlagsTasksMissingStartOrFinishLinks()
        {
            var criteria = Run(new DanglingActivities(), new List<IBelrovelTask>
            {
                T("1"), T("2", "1"), T("3", "2SS"), T("4", "3FF,2"), T("5", "4SF"), T("6", "5FS+1 day,4"), T("7", percent: 100)
            });

            // 1 has no predecessor, 5 only an SF link in, 6 no successor; 3 (SS in, FF out) and 4 (FS in from 2) are linked
            Assert.Equal(new List<string> { "f|1", "f|5", "f|6" }, criteria.GetMarkedTasks());
            // This score is the count of marked tasks, 3, not a percentage. The total of 6 leaves
            // out the completed task 7.
            Assert.Equal(3f, criteria.GetScore());
            Assert.Equal(6, criteria.GetTotal());
        }

        [Fact]
        public void TaskDependencyHelper_ReadsTypesPastLagsAndExternalLinks()
        {
            var tasks = new List<IBelrovelTask>
            {
                T("1"), T("2", "1FS-2d"), T("3", "1SS+4 hrs,2FF"), T("4", "2SF+50%,3ff+1ew"), T("7", external: true),
                T("5", @"C:\plans\other.mpp\7FS+30 mins,9")
            };
            // The second argument is the day length in hours, the same 8 the other tests pass as
            // DayDuration.
            var tdh = new TaskDependencyHelper(tasks, 8);

            // Relationships are looked up by predecessor and then successor unique ID. The type
            // letters are read in either case, and any lag after them, with or without a sign,
            // unit, percent or "ew", is skipped.
            Assert.Equal(TaskRelationship.Finish_To_Start, tdh.getTaskRelationship("f|1", "f|2"));
            Assert.Equal(TaskRelationship.Start_To_Start, tdh.getTaskRelationship("f|1", "f|3"));
            Assert.Equal(TaskRelationship.Finish_To_Finish, tdh.getTaskRelationship("f|2", "f|3"));
            Assert.Equal(TaskRelationship.Start_To_Finish, tdh.getTaskRelationship("f|2", "f|4"));
            Assert.Equal(TaskRelationship.Finish_To_Finish, tdh.getTaskRelationship("f|3", "f|4"));
            // Task 1 has two successors, listed in task order.
            Assert.Equal(new List<string> { "f|2", "f|3" }, tdh.Successors["f|1"]);

            // the external link goes to the external task, the unknown ID 9 is left out
            Assert.Equal(new List<string> { "f|7x" }, tdh.Predecessors["f|5"]);
            // A task with no predecessors gets no key at all rather than an empty list.
            Assert.False(tdh.Predecessors.ContainsKey("f|1"));
        }
    }
}
