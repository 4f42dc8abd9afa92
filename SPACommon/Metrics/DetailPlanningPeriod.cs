namespace SPACommon.Metrics
{
    /// <summary>
    /// Which tasks the 14 point assessment looks at: all, or those starting within a detail planning period
    /// </summary>
    public enum DetailPlanningPeriod
    {
        /// <summary>
        /// This is the first member, so an unset field holds it.
        /// </summary>
        NoPlanningPeriod,
        SixMonthsFromStatus,
        CustomDateRange
    }
}
