namespace ZalriTra.Pregare {
    /// <summary>
    /// ログインユーザ情報
    /// </summary>
    public class LoginUser {
        
        /// <summary>
        /// userid
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// ユーザ名
        /// </summary>
        public string LoginName { get; set; }

        /// <summary>
        /// first name
        /// </summary>
        public string FirstName { get; set; }

        /// <summary>
        /// last name
        /// </summary>
        public string LastName { get; set; }

        /// <summary>
        /// e-mail address
        /// </summary>
        public string EMail { get; set; }

        /// <summary>
        /// company
        /// </summary>
        public string Company { get; set; }

        /// <summary>
        /// section
        /// </summary>
        public string Section { get; set; }

        /// <summary>
        /// title
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// employee code
        /// </summary>
        public string EmployeeCode { get; set; }

        /// <summary>
        /// resource code
        /// </summary>
        public string ResourceCode { get; set; }
    }
}
