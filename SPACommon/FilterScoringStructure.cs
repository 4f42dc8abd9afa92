namespace SPACommon
{
    /// <summary>
    /// Holds the grading bounds. No setter checks a value against GradeType, so callers must keep
    /// the bounds consistent with the grading type.
    /// </summary>
    public class ScoringStructure
    {
        /// <summary>
        /// Describes the grading type of the criteria
        /// </summary>
        /// <remarks>
        /// Descriptions of grading types can be found with the GradingType enumeration
        /// </remarks>
        public GradingType GradeType { get { return gradeType; } set { gradeType = value; } }
        /// <summary>
        /// Left bounds, setting this value when GradeType is BooleanGrade or MiddleTarget causes undefined behavior
        /// </summary>
        public double Left { get { return left; } set { left = value; } }
        /// <summary>
        /// Middle bounds, setting this value when GradeType is anything but RangeGrade or ScaledRangeMidTon causes undefined behavior
        /// </summary>
        public double Middle { get { return middle; } set { middle = value; } }
        /// <summary>
        /// Right bounds, setting this value when GradeType is BooleanGrade or MiddleTarget causes undefined behavior
        /// </summary>
        public double Right { get { return right; } set { right = value; } }
        /// <summary>
        /// Left scale factor, scales may only affect the criteria when used with the ScaledRangeBuildScaled option
        /// </summary>
        public double ScaleLeft { get { return scaleLeft; } set { scaleLeft = value; } }
        /// <summary>
        /// Right scale factor, scales may only affect the criteria when used with the ScaledRangeBuildScaled option
        /// </summary>
        public double ScaleRight { get { return scaleRight; } set { scaleRight = value; } }
        /// <summary>
        /// Number of color usable color transistions. Specified to correctly scale user defined colors.
        /// </summary>
        public int ColorCount { get { return colorCount; } set { colorCount = value; } }

        /// <summary>
        /// Converts this structure to a boolean grade, leaves the scale factors unchanged
        /// </summary>
        public void makeBoolean()
        {
            // For a boolean grade, Middle is the target of 1 and both bounds are 0. ColorCount
            // drops from the default of 3 to 2.
            gradeType = SPACommon.GradingType.BooleanGrade;
            left = 0;
            middle = 1;
            right = 0;
            colorCount = 2;
        }

        private GradingType gradeType;
        private double left;
        private double middle;
        private double right;
        private double scaleLeft;
        /// <summary>
        /// A new structure has ScaleLeft 0, ScaleRight 100 and ColorCount 3. GradeType is the
        /// enum's zero value and all bounds are 0.
        /// </summary>
        private double scaleRight = 100;
        private int colorCount = 3;

        public ScoringStructure()
        {
        }
    }
}
