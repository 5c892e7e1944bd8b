using System;

namespace ZalriTra.Pregare {
    /// <summary>
    /// Scheduled template.
    /// </summary>
    public class ScheduleTemplate {
        /// <summary>
        /// Template id
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Template name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Version
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Template remarks
        /// </summary>
        public string Remarks { get; set; }
    }
}
