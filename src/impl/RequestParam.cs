using System;
using System.Globalization;

namespace ZalriTra.Pregare.impl {

    /// <summary>
    /// A request parameter (key and value) sent to the server.
    /// </summary>
    public sealed class RequestParam {

        /// <summary>
        /// format of date values
        /// </summary>
        private static string DATE_FORMAT = "yyyy/MM/dd";

        /// <summary>
        /// parameter name
        /// </summary>
        private string key;

        /// <summary>
        /// parameter value
        /// </summary>
        private string value;

        /// <summary>
        /// parameter name
        /// </summary>
        internal string Key {
            get { return this.key; }
        }

        /// <summary>
        /// parameter value
        /// </summary>
        internal string Value {
            get { return this.value; }
        }

        /// <summary>
        ///     creates an instance
        /// </summary>
        /// <param name="key">parameter name</param>
        /// <param name="value">parameter value; null is sent as an empty string</param>
        internal RequestParam(string key, object value) {
            this.key = key;
            // Null becomes an empty string, so "key=" is still sent and the parameter is never
            // dropped from the request.
            this.value = value == null ? "" : value.ToString();
        }

        /// <summary>
        ///     creates an instance for a date value
        /// </summary>
        /// <param name="key">parameter name</param>
        /// <param name="dt">date value</param>
        internal RequestParam(string key, DateTime dt) {
            this.key = key;
            // Invariant culture keeps "/" as the separator and Gregorian years whatever the user's
            // locale; for example, 5 March 2024 is sent as "2024/03/05". Only the date is sent;
            // the time of day is dropped.
            this.value = dt.ToString(DATE_FORMAT, CultureInfo.InvariantCulture);
        }
    }
}
