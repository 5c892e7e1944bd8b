namespace ZalriTra.Pregare {
    /// <summary>
    ///     falls if the user does not have permissions to perform the operation.
    /// </summary>
    public class PregareInvalidPermissionException : PregareException {

        /// <summary>
        /// message of the exception
        /// </summary>
        private const string EXCEPTION_MESSAGE = "ユーザにこの操作を実行する権限がありません。";

        /// <summary>
        ///     creates an instance.
        /// </summary>
        public PregareInvalidPermissionException()
            : base(EXCEPTION_MESSAGE, null, null) {
        }
    }
}
