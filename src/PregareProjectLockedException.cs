namespace ZalriTra.Pregare {
    /// <summary>
    ///     falls if the specified project has been locked.
    /// </summary>
    public class PregareProjectLockedException : PregareException {

        /// <summary>
        /// message of the exception
        /// </summary>
        private const string EXCEPTION_MESSAGE = "指定されたプロジェクトは既にロックされています。";

        /// <summary>
        ///     creates an instance.
        /// </summary>
        public PregareProjectLockedException()
            : base(EXCEPTION_MESSAGE, null, null) {
        }
    }
}
