using System;
using System.Xml.Serialization;

namespace SPACommon.Objects
{
    /// <summary>
    /// Refers to another filter only by its FilterId string, and nothing here checks that the id
    /// exists.
    /// </summary>
    [Serializable]
    public class PrerequisiteCriteriaItem
    {
        /// <summary>
        /// File containing referenced criteria
        /// </summary>
        public string FilterId { get { return filterId; } set { filterId = value; } }
        /// <summary>
        /// Whether this is an is equal prerequisite or is not
        /// </summary>
        public bool IsEqual { get { return isEqual; } set { isEqual = value; } }
        /// <summary>
        /// Color to use for output pages
        /// </summary>
        public ScorecardColors ScoreCardColor { get { return scoreCardColor; } set { scoreCardColor = value; } }

        private string filterId;
        private bool isEqual;
        private ScorecardColors scoreCardColor;

        /// <summary>
        /// A new item has a null FilterId, IsEqual false and the zero value of ScorecardColors.
        /// </summary>
        public PrerequisiteCriteriaItem() { }
    }
}
