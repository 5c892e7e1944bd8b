namespace ZalriTra.Pregare {
    /// <summary>
    ///     falls if internal error occurred on the client side. 
    /// </summary>
    public class PregareInvalidParameterException : PregareException {

        /// <summary>
        /// message of the exception
        /// </summary>
        private const string EXCEPTION_MESSAGE = "パラメータが不正です。";

        /// <summary>
        ///     creates an instance
        /// </summary>
        /// <param name="detail">details</param>
        public PregareInvalidParameterException(string detail)
            : base(EXCEPTION_MESSAGE, detail, null) {
        }
    }
}
