/*
 * Turns a criterion's score into a traffic-light color and reads the score value that the
 * criterion grades. Both methods take Matched, Raw or Percent from the Score according to the
 * criterion's ScoreType, with Percent for any other type. GetScoreColor then grades that value by
 * a range, by zero or not, or by two thresholds, and may fold yellow away for two-color criteria.
 */
using SPACommon;
using SPACommon.Objects;

namespace SPAInternal
{
    public class ScoringHelper
    {
        /// <summary>
        /// Unmet prerequisites give gray before any grading, whatever the value. The initial green
        /// is a default only: every grading branch sets its own color.
        /// </summary>
        public static System.Drawing.Color GetScoreColor(Criteria crit, Score score)
        {
            System.Drawing.Color color = System.Drawing.Color.Green;

            double scoreValue;

            switch (crit.ScoreType)
            {
                case ScoreType.MatchedTasks:
                    scoreValue = score.Matched;
                    break;
                case ScoreType.Raw:
                    scoreValue = score.Raw;
                    break;
                default:
                    scoreValue = score.Percent;
                    break;
            }

            if (!score.PrerequisitesSatisfied)
            {
                return System.Drawing.Color.Gray;
            }

            // LeftValue is the target, MiddleValue the green margin and EndValue the extra yellow
            // margin. With 50, 5 and 10, values from 45 to 55 are green, values above 55 up to 65
            // or below 45 down to 35 are yellow, and anything further out stays red.
            if (crit.Grading == GradingType.RANGE)
            {
                color = System.Drawing.Color.Red;
                double midpoint = crit.LeftValue;
                double greenMargin = crit.MiddleValue;
                double yellowMargin = crit.EndValue;
                double greenLow = midpoint - greenMargin;
                double greenHigh = midpoint + greenMargin;

                double yellowLow = greenLow - yellowMargin;
                double yellowHigh = greenHigh + yellowMargin;
                // > greenHigh (yellow), == midpoint +- greenMargin (green)
                // < greenLow (yellow)
                // < yellowLow (red)
                // > yellowHigh (red)
                if (scoreValue >= greenLow && scoreValue <= greenHigh)
                {
                    color = System.Drawing.Color.Green;
                }

                if (scoreValue > greenHigh && scoreValue <= yellowHigh)
                {
                    color = System.Drawing.Color.Yellow;
                }

                if (scoreValue < greenLow && scoreValue >= yellowLow)
                {
                    color = System.Drawing.Color.Yellow;
                }
            }
            else if (crit.Grading == GradingType.EXCEPTION)
            {
                // a value of zero is good, anything else is bad
                if (scoreValue != 0.0)
                {
                    color = System.Drawing.Color.Red;
                }
                else
                {
                    color = System.Drawing.Color.Green;
                }
            }
            else
            {
                // Two thresholds split the scale into at or below LeftValue, below MiddleValue,
                // and the rest. With 10 and 20 under AscendingGoodness, 8 is green, 15 yellow and
                // 25 red; any other grading that reaches this branch swaps green and red.
                if (scoreValue <= crit.LeftValue)
                {
                    color = (crit.Grading == GradingType.AscendingGoodness) ? System.Drawing.Color.Green : System.Drawing.Color.Red;
                }
                else if (scoreValue < crit.MiddleValue)
                {
                    color = System.Drawing.Color.Yellow;
                }
                else
                {
                    color = (crit.Grading == GradingType.AscendingGoodness) ? System.Drawing.Color.Red : System.Drawing.Color.Green;
                }
            }

            // Two-color criteria have no yellow. Yellow becomes green under AscendingGoodness and
            // red otherwise, and that includes the yellow bands of a range grading.
            if (crit.ScoreColorCount == 2 && color == System.Drawing.Color.Yellow)
            {
                color = (crit.Grading == GradingType.AscendingGoodness) ? System.Drawing.Color.Green : System.Drawing.Color.Red;
            }

            return color;
        }

        /// <summary>
        /// Makes the same choice of value as GetScoreColor, but without the prerequisite check.
        /// </summary>
        public static double GetScoringValue(Criteria crit, Score score)
        {
            double scoreValue = 0.0;

            switch (crit.ScoreType)
            {
                case ScoreType.MatchedTasks:
                    scoreValue = score.Matched;
                    break;
                case ScoreType.Raw:
                    scoreValue = score.Raw;
                    break;
                default:
                    scoreValue = score.Percent;
                    break;
            }

            return scoreValue;
        }
    }
}
