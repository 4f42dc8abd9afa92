using System;
using System.Collections.Generic;
using SPACommon;

namespace SPACriteria
{
    /// <summary>
    /// This flags incomplete discrete tasks lacking a start-side link (FS or SS from a predecessor)
    /// or a finish-side link (FS or FF to a successor). The score is the count of such tasks.
    /// </summary>
    public class DanglingActivities : ISPACriteria
    {
        private string lastError = "";
        private List<string> markedTasks = new List<string>();

        private int matchCount = 0;
        private string additionalInformation = "";
        private int totalCount = 0;

        private float score = 0.0f;

        /**
   *The name of the metric
   *
   */

        public string CriteriaName()
        {
            return "Dangling Activities";
        }

        /**
   *The Author of the metric
   *
   */

        public string Author()
        {
            return CriteriaGlobals.Author;
        }

        /**
   *The criteria description
   *
   */

        public string Description()
        {
            return
                "Discovers tasks that are missing links to its start or finish points.  These tasks can change duration without a detectable impact to the schedule.";
        }

        /**
    *The currently used version of the dll
    *
    */

        public string Version()
        {
            return CriteriaGlobals.CriteriaVersion;
        }

        /**
   * System wide unique ID for this criteria 
   *
   */

        public string id()
        {
            return "{F8C3FD5B-5278-4413-9F0E-4B4DA36F0283}";
        }

        /**
   *Gets the last error message
   *
   */

        public string LastError()
        {
            return lastError;
        }

        public bool PerformCalculation(List<IBelrovelTask> tasks, ProjectInformation projectInformation)
        {
            // Predecessors and Successors are read below as maps from a UniqueID to the UniqueIDs
            // linked to it. projectInformation must not be null.
            TaskDependencyHelper tdh = new TaskDependencyHelper(tasks, projectInformation.DayDuration);

            bool retVal = true;
            Reset();
            CriteriaUtils cu = new CriteriaUtils();

            // Build a dictionary of tasks
            Dictionary<string, IBelrovelTask> taskDict = new Dictionary<string, IBelrovelTask>();
            // On duplicate UniqueIDs the first task wins. Later duplicates are still checked in
            // the loop below, but their links resolve to the first.
            foreach(IBelrovelTask task in tasks)
            {
                if (task != null)
                {
                    if (!taskDict.ContainsKey(task.UniqueID))
                        taskDict.Add(task.UniqueID, task);
                }                
            }
            // Completed and summary tasks are neither matched nor counted, and null entries are
            // skipped.
            foreach (IBelrovelTask task in tasks)
            {
                //start with an incomplete,non-summary task
                if (task != null && cu.IsCompleteTask(task) == false && task.Summary == false)
                {
                    //flag if the task is dangling
                    bool dangling = false;

                    //does it have the right relationships from the predecessors
                    bool predLink = false;

                    //does it have the right relationships from the successors
                    bool succLink = false;

                    // A task missing from a map gets an empty list, so it counts as unlinked on
                    // that side.
                    List<string> predecessors;

                    // Get the ID references of the predecessors
                    if (tdh.Predecessors.ContainsKey(task.UniqueID))
                    {
                        predecessors = tdh.Predecessors[task.UniqueID];
                    }
                    else
                    {
                        predecessors = new List<string>();
                    }

                    // Get the successors for this task
                    List<string> successors;
                    if (tdh.Successors.ContainsKey(task.UniqueID))
                    {
                        successors = tdh.Successors[task.UniqueID];
                    }
                    else
                    {
                        successors = new List<string>();
                    }

                    // A side with no links fails without checking relationship types.
                    if (predecessors.Count == 0 || successors.Count == 0)
                    {
                        // If there are no predecessors or successors then this is a dangling task
                        dangling = true;
                    }
                    else
                    {
                        foreach (string predecessorID in predecessors)
                        {
                            IBelrovelTask pred = taskDict[predecessorID];
                            if (pred!=null)
                            {
                                // A link whose other end has this task's UniqueID is ignored
                                // unless that end is external.
                                bool isExternalRelationship = pred.ExternalTask;
                                //Make sure we don't match ourselves
                                if ((pred.UniqueID != task.UniqueID) || isExternalRelationship)
                                {
                                    // Arguments are in the order predecessor, then successor, as
                                    // at the successor check below.
                                    TaskRelationship relationship = tdh.getTaskRelationship(pred.UniqueID, task.UniqueID);

                                    // Only FS and SS from a predecessor drive this task's start.
                                    // FF and SF leave the start unlinked.
                                    switch (relationship)
                                    {
                                        // Finish_To_Start
                                        case TaskRelationship.Finish_To_Start:
                                            predLink = true;
                                            break;
                                        // Start_To_Start
                                        case TaskRelationship.Start_To_Start:
                                            predLink = true;
                                            break;
                                    }
                                }
                            }
                        }

                        foreach (string successorID in successors)
                        {
                            IBelrovelTask successor = taskDict[successorID];
                            if (successor!=null)
                            {
                                bool isExternalRelationship = successor.ExternalTask;
                                //Dont count the taks as its own successor (can happen in MS Project internally) but do supported external relationships
                                if ((successor.UniqueID != task.UniqueID) || isExternalRelationship)
                                {
                                    // This task is the predecessor here.
                                    TaskRelationship relationship = tdh.getTaskRelationship(task.UniqueID, successor.UniqueID);

                                    // Only FF and FS hang off this task's finish. SS and SF from
                                    // it leave the finish unlinked.
                                    switch (relationship)
                                    {
                                        // Finish_To_Finish
                                        case TaskRelationship.Finish_To_Finish:
                                            succLink = true;
                                            break;
                                        // Finish_To_Start
                                        case TaskRelationship.Finish_To_Start:
                                            succLink = true;
                                            break;
                                    }
                                }
                            }
                        }
                    }

                    // Fail if both conditions aren't met.
                    if (!predLink || !succLink)
                    {
                        // Both sides are required. For example, a task with an FS predecessor and
                        // only an SS successor is dangling.
                        dangling = true;
                    }

                    if (dangling)
                    {
                        markedTasks.Add(task.UniqueID);
                        this.matchCount++;
                    }
                    // Every incomplete discrete task is counted, dangling or not.
                    totalCount++;
                }
            }
            return retVal;
        }

        private TaskRelationship GetRelationship(IBelrovelTask task, string successors)
        {
            string[] split = successors.Split(',');
            TaskRelationship retVal = TaskRelationship.Finish_To_Start;

            //look for '\' to determine we have an external task
            //remove it and split at the result
            //this makes the link detection below much simpler
            for (int i = 0; i < split.Length; i++)
            {
                TaskRelationship relationship = TaskRelationship.Finish_To_Start;
                string IDRef = split[i];

                // If the string has a '\' then this is for an external project link
                int extLinkChar = IDRef.LastIndexOf('\\');
                if (extLinkChar != -1)
                {
                    // Remove the leading '\' from the value
                    IDRef = IDRef.Substring(extLinkChar, IDRef.Length - extLinkChar).Trim('\\');
                }

                if (IDRef.Length > 2)
                {
                    string typeString = IDRef.Substring(IDRef.Length - 2, 2);
                    switch (typeString.ToUpper())
                    {
                        case "SS":
                            relationship = TaskRelationship.Start_To_Start;
                            //Trim off the relationship
                            IDRef = IDRef.Substring(0, IDRef.Length - 2);
                            break;
                        case "FF":
                            relationship = TaskRelationship.Finish_To_Finish;
                            //Trim off the relationship
                            IDRef = IDRef.Substring(0, IDRef.Length - 2);
                            break;
                        case "SF":
                            relationship = TaskRelationship.Start_To_Finish;
                            //Trim off the relationship
                            IDRef = IDRef.Substring(0, IDRef.Length - 2);
                            break;
                        case "FS":
                            relationship = TaskRelationship.Finish_To_Start;
                            //Trim off the relationship
                            IDRef = IDRef.Substring(0, IDRef.Length - 2);
                            break;
                        default:
                            break;
                    }
                }

                //Targets are the IBelrovelTask ID only
                if (IDRef == task.UniqueID)
                {
                    //we have found the link we're looking for, return
                    retVal = relationship;
                    break;
                }
            }
            return retVal;
        }

        /**
   *The criteria score
   *
   */

        public float GetScore()
        {
            // This is a count of dangling tasks, not a percentage.
            return (float) matchCount;
        }

        /**
   *The number of matched items
   *
   */

        public int GetMatched()
        {
            return matchCount;
        }
        /**
   *The total items
   *
   */
        public int GetTotal()
        {
            return totalCount;
        }

        /**
   *The tasks to be marked
   *
   */

        public List<string> GetMarkedTasks()
        {
            return markedTasks;
        }

        /**
   *Forces the critera instance to reset itself 
   *putting it into a like new state.
   */

        public void Reset()
        {
            ResetLastError();
            this.markedTasks.Clear();
            this.score = 0.0f;
            this.matchCount = 0;
            this.totalCount = 0;
        }
        /**
   *Tells the caller if the critria
   *may accepts input selections other
   *than the default scoring.
   */

        public bool HasInputs()
        {
            return false;
        }

        /**
   *The criteria's additional input items.
   */

        public List<CriteriaInput> GetInputs()
        {
            // there are no inputs at this time.
            return null;
        }

        /**
   *The criteria's additional input items.
   */

        public void SetInputs(List<CriteriaInput> inputs)
        {
            // There are no inputs at this time.
        }

        /**
   *The criteria's default scoring structure
   */

        public ScoringStructure GetDefaultScoring()
        {
            ScoringStructure retVal = new ScoringStructure();
            // MiddleGrade is EXCEPTION: zero dangling tasks grades good, and any other count bad.
            retVal.GradeType = GradingType.MiddleGrade;
            retVal.Left = 0.0;
            retVal.Middle = 1.0;
            retVal.Right = 0.0;
            return retVal;
        }

        /**
   *The critiera's optional additional information
   */

        public string AdditionalInformation()
        {
            return additionalInformation;
        }

        /**
   *Tells the caller if its a Percent, Whole Number, Unknown,
   *Or Boolean (Yes/No) metric.
   */

        public ScoreType CriteriaScoreType()
        {
            // Graded yes or no on whether any task matched, though GetScore returns the count.
            return ScoreType.eBoolean;
        }

        private void ResetLastError()
        {
            this.lastError = "";
        }
    }
}
