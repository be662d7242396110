namespace ZenlaLix.Dal
{
    /// <summary>
    /// Units of a retest period. Months and weeks are the ids of <see cref="RetestPeriodUnit" />; the formats
    /// spell them in several ways.
    /// </summary>
    public enum RetestPeriodUnitEnum
    {
        /// <summary>
        /// Several names share a value, so Enum.ToString on a shared value does not reliably give
        /// any particular one of its names.
        /// </summary>
        NONE = 0,
        NoRetest = NONE,
        Months = 1,
        MONTHS = Months,
        Month = Months,
        MONTH = Months,
        Weeks = 2,
        WEEKS = Weeks,
        Week = Weeks,
        Days = 3,
        Years = 4,
        Decades = 5,
        Today = 6,
        Visual = 7,
        UNIT = 8
    }
}
