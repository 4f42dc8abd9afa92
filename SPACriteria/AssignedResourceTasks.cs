/*
 * Scores a task list by counting tasks that CriteriaUtils reports as having no assigned resource
 * and turning that count into a percentage of incomplete tasks. It also records the UniqueID of
 * each matched task. PerformCalculation resets all state first, then fills the counts, the marked
 * list and the score. The getters only read those fields, so their values are meaningful only
 * after a calculation has run. The criteria takes no inputs and supplies a fixed left-middle-right
 * default scoring.
 */
using System;
using System.Collections.Generic;
using SPACommon;

namespace SPACriteria
{
    public class AssignedResourceTasks : ISPACriteria
    {
        private string lastError = "";
        /// <summary>
        /// Holds the UniqueID of each matched task. GetMarkedTasks returns this same list, so a
        /// later Reset or PerformCalculation clears a list a caller is still holding.
        /// </summary>
        private List<string> markedTasks = new List<string>();

        private int matchCount = 0;
        private int totalCount = 0;

        private float score = 0.0f;

        /**
   *The name of the metric
   *
   */

        public string CriteriaName()
        {
            return "Tasks Without Assigned Resources";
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
            return "A resource loaded project schedule should have resources assigned to all discrete tasks and should not have resources assigned to summary tasks. Resource planning requires that all discrete tasks be resource loaded in order to analyze and identify resource constraints or overloaded resources.\r\n\r\nCalculation is tasks without assigned resources as a percentage of incomplete tasks.";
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
            return "{E782515F-4A61-4652-B734-FBBA9629DBCA}";
        }

        public bool PerformCalculation(List<IBelrovelTask> tasks, ProjectInformation projectInformation)
        {
            bool retVal = true;

            CriteriaUtils cu = new CriteriaUtils();
            // Clearing first keeps the counts and marks of an earlier run from adding to this one.
            Reset();

            foreach (IBelrovelTask task in tasks)
            {
                // Null entries are skipped and count toward neither total.
                if (task != null)
                {
                    // The two checks are independent, so a matched task need not be incomplete,
                    // and one task can add to both counts.
                    if (cu.IsNoAssignedResourceTask(task))
                    {
                        matchCount++;
                        markedTasks.Add(task.UniqueID);
                    }

                    if(cu.IsIncompleteTask(task))
                    {
                        totalCount++;
                    }
                }
            }

            // With no incomplete tasks the score keeps the 0 set by Reset instead of dividing by
            // zero.
            if (totalCount > 0)
            {
                // The float cast avoids integer division; for example, 3 matches over 12
                // incomplete tasks gives 0.25 * 100 = 25.
                score = ((float)matchCount / totalCount) * 100;
            }

            // Always true, and nothing in this class sets lastError.
            return retVal;
        }

        /**
   *The criteria score
   *
   */

        public float GetScore()
        {
            return score;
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
   *Gets the last error message
   *
   */

        public string LastError()
        {
            return lastError;
        }

        private void ResetLastError()
        {
            this.lastError = "";
        }

        public bool HasInputs()
        {
            return false;
        }

        public List<CriteriaInput> GetInputs()
        {
            // Returns null rather than an empty list, matching HasInputs returning false.
            return null;
        }
        public void SetInputs(List<CriteriaInput> inputs)
        {

        }

        public ScoringStructure GetDefaultScoring()
        {
            ScoringStructure retVal = new ScoringStructure();
            retVal.GradeType = GradingType.LeftMiddleRight;
            retVal.Left = 5.0;
            retVal.Middle = 10.0;
            retVal.Right = 0.0;
            return retVal;
        }

        public string AdditionalInformation()
        {
            return "";
        }

        public ScoreType CriteriaScoreType()
        {
            return ScoreType.ePercent;
        }
    }
}
