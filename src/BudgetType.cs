namespace ZalriTra.Pregare
{
    /// <summary>
    /// Select information to update.
    /// </summary>
    public enum BudgetType
    {
        /// <summary>
        /// estimated budget
        /// </summary>
        EstimatedBudget = 1,
        /// <summary>
        /// effective budget
        /// </summary>
        EffectiveBudget = 2,
        /// <summary>
        /// estimated budget and effective budget
        /// </summary>
        BothBudget = 3,
    }
}
