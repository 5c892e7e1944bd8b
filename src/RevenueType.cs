namespace ZalriTra.Pregare
{
    /// <summary>
    /// Select information to update.
    /// </summary>
    public enum RevenueType
    {
        /// <summary>
        /// Plannned revenue
        /// </summary>
        PlannedRevenue = 1,
        /// <summary>
        /// Actual revenue.
        /// </summary>
        ActualRevenue = 2,
        /// <summary>
        /// Planned revenue and Actual revenue.
        /// </summary>
        BothRevenue = 3,
    }
}
