namespace ZalriTra.Pregare {
    /// <summary>
    /// Cost item.
    /// </summary>
    public class CostItem {

        /// <summary>
        /// id
        /// </summary>
        public int Id;

	    /// <summary>
        /// code
        /// </summary>
        public string Code;

	    /// <summary>
        /// name
        /// </summary>
        public string Name;

	    /// <summary>
        /// aggregation
        /// </summary>
        public int Aggregation;
    }

}
