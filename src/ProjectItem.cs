using System;
using System.Collections.Generic;

namespace ZalriTra.Pregare {

    /// <summary>
    /// Project item.
    /// </summary>
    public class ProjectItem {

        /// <summary>
        /// Project item Id
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Project id
        /// </summary>
        public int ProjectId { get; set; }

        /// <summary>
        /// Project item name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Date
        /// </summary>
        public DateTime ItemDate { get; set; }

        /// <summary>
        /// Status
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// Locked flag
        /// </summary>
        public bool LockedFlag { get; set; }

        /// <summary>
        /// Attributes
        /// </summary>
        public IDictionary<string, object> Attributes { get; set; }

        /// <summary>
        /// Starts every item with an empty attribute map, so callers can add to Attributes without
        /// checking for null. Attributes asked for by name are expected to go into this map.
        /// </summary>
        public ProjectItem() {
            Attributes = new Dictionary<string, object>();
        }

    }
}
