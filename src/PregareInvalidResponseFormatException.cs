using System;

namespace ZalriTra.Pregare {

    /// <summary>
    ///     falls if the response is invalid format.
    /// </summary>
    public class PregareInvalidResponseFormatException : PregareException {
        /// <summary>
        /// message of the exception
        /// </summary>
        private const string EXCEPTION_MESSAGE = "サーバ呼び出しに失敗しました。";

        /// <summary>
        ///     creates an instance
        /// </summary>
        /// <param name="detail">details</param>
        /// <param name="ex">the exception thrown</param>
        public PregareInvalidResponseFormatException(string detail, Exception ex)
            : base(EXCEPTION_MESSAGE, detail, ex) {
        }
    }
}
