using System;
using System.Net;
using System.Xml;

namespace ZalriTra.Pregare.impl {
    /// <summary>
    /// Transport used by the client. CallPregare sends a form POST and returns the XML only when
    /// the server reports success; every failure is thrown as a PregareException subtype.
    /// CallPregareRaw returns the raw response so a caller can read bodies that are not XML, then
    /// pass them to ParsePregareResponse if needed.
    /// </summary>
    public interface IHttpClient {

        /// <summary>
        ///     ベースとなるPREGAREサーバのURL
        ///     example)http://example.org:8080/PREGARE
        /// </summary>
        String BaseUrl { get; set; }

        /// <summary>
        ///     プロクシ
        /// </summary>
        WebProxy Proxy { get; set; }

        /// <summary>
        ///     server certificate check permission policy
        /// </summary>
        ICertificatePolicy CertificatePolicy { get; set; }

        /// <summary>
        ///     Authentication information used for basic authentication
        /// </summary>
        NetworkCredential Credential { get; set; }

        /// <summary>
        ///     timeout value setting (in ms.)
        /// </summary>
        Int32 Timeout { get; set; }


        /// <summary>
        /// Create a request and call the server.
        /// </summary>
        /// <param name="url">URL of the request destination</param>
        /// <param name="requestParams">array of the request parameter</param>
        /// <returns>response</returns>
        XmlDocument CallPregare(string url, params RequestParam[] requestParams);

        /// <summary>
        /// Create a request and call the server.
        /// </summary>
        /// <param name="url">URL of the request destination</param>
        /// <param name="requestParams">array of the request parameter</param>
        /// <returns>pregare response</returns>
        HttpWebResponse CallPregareRaw(string url, params RequestParam[] requestParams);

        /// <summary>
        /// response from PREGARE server, interpret, if an error response has occurred..
        ///     throws appropriate exception. in the case of normal, the response instance is returned.
        /// </summary>
        /// <param name="response">instance of HttpWebResponse</param>
        /// <returns>response as XML DOM object</returns>
        XmlDocument ParsePregareResponse(HttpWebResponse response);
    }
}
