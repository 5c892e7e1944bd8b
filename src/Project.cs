using System.Collections.Generic;

namespace ZalriTra.Pregare {
    /// <summary>
    /// project.
    /// </summary>
    public class Project {

        /// <summary>
        /// id
        /// </summary>
        public int Id;

	    /// <summary>
        /// code
        /// </summary>
        public string Code;

	    /// <summary>
        /// project name
        /// </summary>
        public string Name;

	    /// <summary>
        /// fiscal year
        /// </summary>
        public int? FiscalYear;

	    /// <summary>
        /// starting month
        /// </summary>
        public string StartYearMonth;

	    /// <summary>
        /// end month
        /// </summary>
        public string EndYearMonth;

	    /// <summary>
        /// flag to establish whether or not the project is locked
        /// </summary>
        public int LockedFlag;

        /// <summary>
        /// Project attributes
        /// </summary>
        public IDictionary<string, object> Attributes;
    }

}
