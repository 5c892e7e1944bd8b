using System;

namespace ZalriTra.Pregare {
    /// <summary>
    /// Man hours.
    /// </summary>
    public class ManHour {

        /// <summary>
        /// project id
        /// </summary>
        public int ProjectId;

        /// <summary>
        /// name of project
        /// </summary>
        public string ProjectName;


        /// <summary>
        /// code of project
        /// </summary>
        public string ProjectCode;

	    /// <summary>
        /// resource id
        /// </summary>
        public int ResourceId;

        /// <summary>
        /// resource code
        /// </summary>
        public string ResourceCode;

	    /// <summary>
        /// name of resource
        /// </summary>
        public string ResourceName;

        /// <summary>
        /// worked date
        /// </summary>
        public DateTime WorkedDate;

        /// <summary>
        /// business category
        /// </summary>
        public string BusinessCategory;

	    /// <summary>
        /// time category
        /// </summary>
        public int TimeCategory;

	    /// <summary>
        /// hours the resource worked
        /// </summary>
        public double WorkedHours;
    }

}
