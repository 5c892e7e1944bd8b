using System;

namespace ZalriTra.Pregare {

    /// <summary>
    /// Expense claim item.
    /// </summary>
    public class ExpenseClaim {

        /// <summary>
        /// Id
        /// </summary>
        public int Id;

        /// <summary>
        /// Expense claim date
        /// </summary>
        public DateTime ExpenseClaimDate;

        /// <summary>
        /// User id
        /// </summary>
        public int UserId;

        /// <summary>
        /// Claimer look up name
        /// </summary>
        public string ClaimerName;

        /// <summary>
        /// Remarks
        /// </summary>
        public string Remarks;

    }

}
