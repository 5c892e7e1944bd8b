namespace ZalriTra.Pregare {
    /// <summary>
    ///     falls if the imported CSV data includes any invalid data.
    /// </summary>
    public class PregareInvalidCsvDataException : PregareException {

        /// <summary>
        /// message of the exception
        /// </summary>
        private const string EXCEPTION_MESSAGE = "CSVデータに誤りがあります。";

        /// <summary>
        ///     creates an instance
        /// </summary>
        /// <param name="detail">details</param>
        public PregareInvalidCsvDataException(string detail)
            : base(EXCEPTION_MESSAGE, detail, null) {
        }
    }
}
