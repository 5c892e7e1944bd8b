using System;

namespace ZalriTra.Pregare {

    /// <summary>
    /// Expense item.
    /// </summary>
    public class Expense {

        /// <summary>
        /// Id
        /// </summary>
        public int Id;

        /// <summary>
        /// Line Number
        /// </summary>
        public int LineNumber;

        /// <summary>
        /// Project id
        /// </summary>
        public int ProjectId;

        /// <summary>
        /// Project name
        /// </summary>
        public string ProjectName;

        /// <summary>
        /// Project code
        /// </summary>
        public string ProjectCode;

        /// <summary>
        /// Expense date
        /// </summary>
        public DateTime ExpenseDate;

        /// <summary>
        /// Cost item Id
        /// </summary>
        public int CostItemId;

        /// <summary>
        /// Cost item code
        /// </summary>
        public string CostItemCode;

        /// <summary>
        /// Cost item name
        /// </summary>
        public string CostItemName;

        /// <summary>
        /// Resource code
        /// </summary>
        public string Code;

        /// <summary>
        /// Claimer's name
        /// </summary>
        public string UserName;


        /// <summary>
        /// Description
        /// </summary>
        public string Description;

        /// <summary>
        /// Expense Amount 
        /// </summary>
        public long Amount;

        /// <summary>
        /// Remarks
        /// </summary>
        public string Remarks;

        /// <summary>
        /// Receipt number
        /// </summary>
        public string ReceiptNumber;
    }
}
