namespace ZalriTra.Pregare {
    /// <summary>
    /// Condition.
    /// </summary>
    public class Condition {

        /// <summary>
        /// id
        /// </summary>
        public int Id;

	    /// <summary>
        /// name
        /// </summary>
        public string Name;

	    /// <summary>
        /// publicity
        /// </summary>
        public string publicity;
    }
}
