namespace ZalriTra.Pregare {
    /// <summary>
    /// class holding one record of business category master
    /// </summary>
    public class BusinessCategory {

        /// <summary>
        /// sorting order
        /// </summary>
        public int Order;

	    /// <summary>
        /// type of business
        /// </summary>
        public string Name;
    }
}
