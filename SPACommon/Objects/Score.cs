using System;
using System.Collections.Generic;

namespace SPACommon.Objects
{
    /// <summary>
    /// The result of one criteria on the tasks of one file
    /// </summary>
    [Serializable]
    public class Score
    {
        private List<string> matchedIds;
        private List<TaskInformation> matchedTasks;

        public string CriteriaId { get; set; }
        /// <summary>
        /// Matched tasks as a percentage of the tasks counted (GetMatched, GetTotal)
        /// </summary>
        public float Percent { get; set; }
        /// <summary>
        /// Number of matched tasks (GetMatched)
        /// </summary>
        public int Matched { get; set; }
        /// <summary>
        /// The criteria's own score (GetScore)
        /// </summary>
        public float Raw { get; set; }
        public bool PrerequisitesSatisfied { get; set; }
        /// <summary>
        /// Both lists are created on read when null, so setting null or an absent XML element still
        /// gives an empty list.
        /// </summary>
        public List<string> MatchedIds { get { if (matchedIds == null) matchedIds = new List<string>(); return matchedIds; } set { matchedIds = value; } }
        public List<TaskInformation> MatchedTasks { get { if (matchedTasks == null) matchedTasks = new List<TaskInformation>(); return matchedTasks; } set { matchedTasks = value; } }

        /// <summary>
        /// A new score counts as satisfied until something clears the flag.
        /// </summary>
        public Score()
        {
            PrerequisitesSatisfied = true;
        }
    }
}
