namespace SPACommon
{
    /// <summary>
    /// How a score is graded (see SPAInternal.ScoringHelper)
    /// </summary>
    public enum GradingType
    {
        /// <summary>
        /// Low scores are good: green up to the left value, yellow below the middle value, red above
        /// </summary>
        AscendingGoodness,
        /// <summary>
        /// Green within the middle value of the left value, yellow within the end value beyond, red outside
        /// </summary>
        RANGE,
        /// <summary>
        /// A score of zero is good, anything else is bad
        /// </summary>
        EXCEPTION,
        /// <summary>
        /// These aliases share the value of the member they name, so a switch cannot list both
        /// names as cases. ToString on the value may print either name.
        /// </summary>
        LeftMiddleRight = AscendingGoodness,
        BooleanGrade = EXCEPTION,
        MiddleGrade = EXCEPTION
    }

    /// <summary>
    /// Percent, whole number, unknown or boolean (yes/no) metric
    /// </summary>
    public enum ScoreType
    {
        ePercent,
        eWholeNumber,
        eUnknown,
        eBoolean,
        /// <summary>
        /// Graded by the total count of the score
        /// </summary>
        Raw,
        /// <summary>
        /// MatchedTasks and RawCount are both eWholeNumber, and FullCount is Raw, so comparing them
        /// tells the names apart only by value.
        /// </summary>
        Percent = ePercent,
        MatchedTasks = eWholeNumber,
        RawCount = eWholeNumber,
        FullCount = Raw
    }

    public enum ScorecardColors
    {
        Green,
        Yellow,
        Red,
        Gray
    }

    /// <summary>
    /// Task constraints, numbered as Microsoft Project numbers them
    /// </summary>
    public enum ConstraintType
    {
        /// <summary>
        /// Values are implicit (0 to 7) and must follow that numbering. Reordering or inserting a
        /// member changes the meaning of stored values.
        /// </summary>
        AsSoonAsPossible,
        AsLateAsPossible,
        MandatoryStart,
        MandatoryFinish,
        StartNoEarlierThan,
        StartNoLaterThan,
        FinishNoEarlierThan,
        FinishNoLaterThan
    }

    public enum CriteriaFieldType
    {
        Task,
        Resource,
        Project
    }

    public enum CriteriaFieldDesignation
    {
        None
    }
}

namespace SPAUtility
{
    public enum CriteriaInputType
    {
        Text,
        Number,
        Date,
        Boolean
    }
}
