namespace ZalriTra.Pregare {
    /// <summary>
    /// Resource.
    /// </summary>
    public class Resource {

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
    }
}
