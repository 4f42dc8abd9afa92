using System;

namespace SPACommon.Objects
{
    /// <summary>
    /// A criteria as a report uses it: what it is and how its score is graded
    /// </summary>
    [Serializable]
    public class Criteria
    {
        /// <summary>
        /// A Criteria created without a value uses three colours.
        /// </summary>
        private int scoreColorCount = 3;

        public string FilterId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public GradingType Grading { get; set; }
        public ScoreType ScoreType { get; set; }
        /// <summary>
        /// What LeftValue, MiddleValue and EndValue mean depends on Grading; see GradingType.
        /// </summary>
        public double LeftValue { get; set; }
        public double MiddleValue { get; set; }
        public double EndValue { get; set; }
        public int ScoreColorCount { get { return scoreColorCount; } set { scoreColorCount = value; } }
    }
}
