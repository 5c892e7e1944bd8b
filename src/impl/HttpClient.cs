using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace ZalriTra.Pregare.impl {

    /// <summary>
    /// HttpClient.
    /// </summary>
    internal class HttpClient : IHttpClient {

        /// <summary>
        /// cookies kept between requests
        /// </summary>
        private readonly CookieContainer cookies = new CookieContainer();

        /// <summary>
        /// Timeout Value
        /// </summary>
        private Int32 timeoutValue_ = 100000;

        /// <summary>
        /// base URL of the server
        /// </summary>
        private String baseUrl;

        /// <summary>
        /// proxy
        /// </summary>
        private WebProxy proxy;

        /// <summary>
        /// server certificate check policy
        /// </summary>
        private ICertificatePolicy certificatePolicy_;

        /// <summary>
        /// credential for basic authentication
        /// </summary>
        private NetworkCredential credential_;

        #region properties

        /// <summary>
        ///     サーバのベースURL。
        /// </summary>
        public String BaseUrl {
            get { return this.baseUrl; }
            set { this.baseUrl = value; }
        }

        /// <summary>
        ///     プロキシ
        /// </summary>
        public WebProxy Proxy {
            get { return this.proxy; }
            set { this.proxy = value; }
        }

        /// <summary>
        ///     サーバ証明書チェック許容方針
        /// </summary>
        public ICertificatePolicy CertificatePolicy {
            get { return this.certificatePolicy_; }
            set { this.certificatePolicy_ = value; }
        }

        /// <summary>
        ///     ベーシック認証に使用する認証情報
        /// </summary>
        public NetworkCredential Credential {
            get { return this.credential_; }
            set { this.credential_ = value; }
        }

        /// <summary>
        ///     タイムアウト値をミリ秒単位で取得または設定します。
        /// </summary>
        /// <value>タイムアウト値をミリ秒単位で指定します。</value>
        public Int32 Timeout {
            get { return this.timeoutValue_; }
            set { this.timeoutValue_ = value; }
        }

        #endregion properties

        #region integration of pregare

        /// <summary>
        /// Prepare a request, execute and obtain response.
        /// </summary>
        /// <param name="url">request URL</param>
        /// <param name="requestParams">parameters to pregare (array of the request parameter), </param>
        /// <returns>response document</returns>
        public XmlDocument CallPregare(string url, params RequestParam[] requestParams) {
            // Any transport failure is turned into a PregareException by CallPregareRaw before
            // parsing. A response with an error code in its Result element throws in
            // ParsePregareResponse, so callers only ever get back a successful document.
            return this.ParsePregareResponse(this.CallPregareRaw(url, requestParams));
        }

        /// <summary>
        /// Prepare a request, execute and obtain response.
        /// </summary>
        /// <param name="url">request URL</param>
        /// <param name="requestParams">calling parameters (array of request parameter)</param>
        /// <returns>response message</returns>
        public HttpWebResponse CallPregareRaw(string url, params RequestParam[] requestParams) {
            try {
                // UriFormatException from building the request maps to PregareInvalidUrlException.
                // This catches a base URL plus path that is not a valid absolute URI.
                var webreq = this.CreateHttpWebRequest(url);
                this.WriteParameters(webreq, requestParams);
                return (HttpWebResponse)webreq.GetResponse();
            } catch (UriFormatException e) {
                throw new PregareInvalidUrlException(e);
            } catch (WebException e) {
                // ProtocolError is the only status that carries a response object; for the other
                // statuses e.Response may be null, so it is read only here.
                if (e.Status == WebExceptionStatus.ProtocolError) {
                    // The error response is closed when it has been read, so that its pooled
                    // connection is released for later requests.
                    using (var res = (HttpWebResponse)e.Response) {
                        var statusCode = res.StatusCode;
                        if (statusCode == HttpStatusCode.Unauthorized) {
                            // The responding URL and the WWW-Authenticate header go into the
                            // exception, so a caller can see which realm and scheme the server asked
                            // for and supply a Credential.
                            var resUrl = res.ResponseUri;
                            var authenticate = res.GetResponseHeader("WWW-Authenticate");
                            throw new PregareUnauthorizedException(resUrl, authenticate, e);
                        } else if (statusCode == HttpStatusCode.NotFound) {
                            throw new PregareInvalidUrlException(e);
                        }
                    }
                } else if (e.Status == WebExceptionStatus.TrustFailure) {
                    throw new PregareTrustFailuerException(e);
                }
                // Every WebException not matched above ends here, including ProtocolError with
                // status codes other than 401 and 404.
                throw new PregareException(e.Message, e);
            }
        }

        /// <summary>
        /// Parse the response from pregare sever, and throw an exception upon an error. 
        ///     
        /// </summary>
        /// <param name="webres">http response</param>
        /// <returns>parsed XML document</returns>
        public XmlDocument ParsePregareResponse(HttpWebResponse webres) {
            var document = this.GetXmlFromResponse(webres);
            var returnValue = this.GetReturnValueFromXml(document);
            // Codes without a case here, such as 1, 9 and 10, fall to default and raise a plain
            // PregareException that carries the numeric code.
            switch (returnValue) {
                case NORMAL_RESPONSE:
                    return document;
                case ERROR_AUTHENTICATION_FAILURE:
                    throw new PregareInvalidUserException();
                case ERROR_PERMISSION:
                // An answer saying the server does not use EPM is reported as a permission error,
                // the same as code 12.
                case ERROR_NOT_USE_EPM_SERVER:
                    throw new PregareInvalidPermissionException();
                case ERROR_NOTFOUND:
                    throw new PregareNoSuchRecordException();
                case ERROR_NOT_LOGGED_IN:
                    throw new PregareNotLoggedInException();
                case ERROR_LICENSE:
                    throw new PregareInvalidLicenseException();
                case ERROR_PROJECT_LOCKED:
                    throw new PregareProjectLockedException();
                case ERROR_INPUT_CLOSED_MONTH:
                    throw new PregareInputClosedMonthException();
                case ERROR_CSV_DATA:
                    // Only CSV, field-value and parameter-name errors carry the server's detail
                    // text; the other codes throw an exception with a fixed message.
                    throw new PregareInvalidCsvDataException(this.GetErrorDetail(document));
                case ERROR_NO_SUCH_PROJECT:
                    throw new PregareNoSuchProjectException();
                case ERROR_NO_SUCH_TEMPLATE:
                    throw new PregareNoSuchTemplateException();
                case ERROR_NO_LATEST_SCHEDULE:
                    throw new PregareNoLatestScheduleException();
                case ERROR_ALREADY_CHECKED_OUT:
                    throw new PregareAlreadyCheckedOutException();
                case ERROR_NOT_CHECKED_OUT:
                    throw new PregareNotCheckedOutException();
                case ERROR_MISSING_REQUIRED_FIELD:
                    throw new PregareMissingRequiredFieldException();
                case ERROR_PROJECT_ITEM_LOCKED:
                    throw new PregareProjectItemLockedException();
                case ERROR_INVALID_FIELD_VALUE:
                    throw new PregareInvalidFieldValueException(this.GetErrorDetail(document));
                case ERROR_PARAMETER_NAME:
                    throw new PregareInvalidParameterException(this.GetErrorDetail(document));
                default:
                    throw new PregareException("Server returned error response. (CODE="
                            + returnValue + ")", null);
            }
        }

        /// <summary>
        /// Send the request.
        /// </summary>
        /// <param name="webreq">webrequest not filled</param>
        /// <param name="requestParams">request parameters</param>
        private void WriteParameters(WebRequest webreq, RequestParam[] requestParams) {
            // ContentLength must be the byte count of the UTF-8 body, not the character count;
            // multibyte text such as Japanese makes the two differ.
            var utf8 = Encoding.UTF8.GetBytes(this.MakeParameterString(requestParams));
            webreq.ContentLength = utf8.Length;
            var requestStream = webreq.GetRequestStream();
            requestStream.Write(utf8, 0, utf8.Length);
            requestStream.Close();
        }

        /// <summary>
        /// Generate the parameter string for the POST method.
        ///     
        /// </summary>
        /// <param name="requestParams">request parameter</param>
        /// <returns>parameters. in the form of "key=value&amp;key=value"</returns>
        private String MakeParameterString(RequestParam[] requestParams) {
            var sb = new StringBuilder();
            var separator = "";
            foreach (var param in requestParams) {
                sb.Append(separator);
                sb.Append(param.Key);
                sb.Append("=");
                // Only values are escaped, so keys must already be URL-safe. For example, the
                // value "a b&c" is sent as "a%20b%26c".
                sb.Append(Uri.EscapeDataString(param.Value));
                separator = "&";
            }
            return sb.ToString();
        }

        /// <summary>
        /// Create a request to PREGARE (the server) according to the configuration.
        /// </summary>
        /// <param name="url">accessing destination URL</param>
        /// <returns>prepared request</returns>
        private HttpWebRequest CreateHttpWebRequest(String url) {
            var webreq = (HttpWebRequest)WebRequest.Create(this.BaseUrl + url);
            webreq.Method = "POST";
            webreq.ContentType = "application/x-www-form-urlencoded";
            // All requests share one CookieContainer, which keeps the session cookie set at login
            // for later calls. Replacing it per request would lose the logged-in state.
            webreq.CookieContainer = this.cookies;

            // proxy
            if (this.proxy != null) {
                webreq.Proxy = this.proxy;
            }

            // certificate check
            if (this.certificatePolicy_ != null) {
                // This sets a process-wide static, so the policy applies to every HTTPS connection
                // in the application, not just this client's.
                ServicePointManager.CertificatePolicy = this.certificatePolicy_;
            }

            // credential
            if (this.credential_ != null) {
                webreq.Credentials = this.credential_;
            }

            // timeout value
            webreq.Timeout = this.timeoutValue_;

            return webreq;
        }

        /// <summary>
        /// parse xml document from response.
        /// </summary>
        /// <param name="webres">HttpWebResponse</param>
        /// <returns>XMLDocument</returns>
        private XmlDocument GetXmlFromResponse(HttpWebResponse webres) {
            var body = HttpClient.ReadResponse(webres);
            try {
                // Control characters are replaced before LoadXml because XML 1.0 rejects them, and
                // one stray byte would otherwise fail the whole response.
                body = this.EscapeControlCharacters(body);
                var document = new XmlDocument();
                document.LoadXml(body);
                return document;
            } catch (WebException e) {
                throw new PregareInvalidResponseFormatException(body, e);
            } catch (XmlException e) {
                // detects a response for certain authentication failure
                if (body.IndexOf("ユーザ名またはパスワードが間違っています。") >= 0) {
                    throw new PregareInvalidUserException();
                }
                // detects a response for certain authentication failure (open id)
                if (body.IndexOf("<title>PREGARE ログイン</title>") >= 0) {
                    throw new PregareNotLoggedInException();
                }
                throw new PregareInvalidResponseFormatException(body, e);
            }
        }

        /// <summary>
        ///     reads the content of the response as a UTF-8 character string.
        /// </summary>
        /// <param name="webres">instance of HttpWebResponse</param>
        /// <returns>body of the response in a character string</returns>
        private static String ReadResponse(WebResponse webres) {
            using (var stream = webres.GetResponseStream()) {
                // StreamReader with no encoding argument reads as UTF-8 unless a byte-order mark
                // says otherwise; the Content-Type charset is ignored.
                using (var sr = new StreamReader(stream)) {
                    return sr.ReadToEnd();
                }
            }
        }

        /// <summary>
        ///     precautions are taken so that control code may break XML
        ///     parsing. Receives XML of response, and converts the control
        ///     code other than line space characters below 0x20 may include
        ///     it, into{# XX}. Return it.
        /// </summary>
        /// <param name="s">response in XML</param>
        /// <returns>XML document converted</returns>
        private String EscapeControlCharacters(String s) {
            var buf = new StringBuilder();
            foreach (var c in s) {
                // Tab, CR and LF are legal in XML and kept as they are. For example, character
                // 0x01 becomes "{#1}" and ESC (0x1B) becomes "{#27}", so the text changes but
                // parsing succeeds.
                if ('\0' <= c && c < ' '
                        && c != '\t' && c != '\r' && c != '\n') {
                    buf.Append("{#");
                    buf.Append((int)c);
                    buf.Append("}");
                } else {
                    buf.Append(c);
                }
            }
            return buf.ToString();
        }

        /// <summary>
        ///     acquires the processing result (return value) from XML character string
        ///     is shown
        /// </summary>
        /// <param name="document">Response of XMLdocument</param>
        /// <returns>processing result value</returns>
        private int GetReturnValueFromXml(XmlDocument document) {
            var nodes = document.GetElementsByTagName("Result");
            // Assumes the first Result element has a "value" attribute. If Result is missing,
            // nodes[0] returns null and the next line throws NullReferenceException rather than a
            // Pregare exception.
            var result = nodes[0];
            var value = result.Attributes["value"].Value;
            if (value == "OK") {
                // normal termination
                return NORMAL_RESPONSE;
            }
            // error
            return Int32.Parse(result.Attributes["reason"].Value);
        }

        /// <summary>
        ///     acquires error details.,
        /// </summary>
        /// <param name="document">Response of XMLdocument</param>
        /// <returns>detail of the error</returns>
        private string GetErrorDetail(XmlDocument document) {
            var nodes = document.GetElementsByTagName("Result");
            var sb = new StringBuilder();
            foreach (XmlNode node in nodes) {
                sb.AppendLine(node.InnerText);
            }
            // Line endings are normalised to CRLF. Removing CR first keeps CRLF input from
            // becoming CRCRLF, so "a\r\nb" and "a\nb" both end up as "a\r\nb".
            sb.Replace("\r", "");
            sb.Replace("\n", "\r\n");
            return sb.ToString();
        }

        /// <summary>
        /// Normal response.
        /// </summary>
        private const Int32 NORMAL_RESPONSE = 0;

        #endregion

        #region response codes

        #region pregare common error code
        // errors common to various operations

        /// <summary>
        /// conversion to integer value and date, or the same failure of regulation check.
        /// </summary>
        private const Int32 ERROR_VALUE_TYPE = 1;

        /// <summary>
        /// parameter name error. internal API possibility
        /// </summary>
        private const Int32 ERROR_PARAMETER_NAME = 2;

        /// <summary>
        /// among operations
        /// </summary>
        private const Int32 ERROR_UNEXPECTED = 9;

        /// <summary>
        /// failed to operate due to inhibit set test error
        /// </summary>
        private const Int32 ERROR_GENERAL = 10;

        /// <summary>
        /// authentication failure. password error, session timeout, lack of session establishment confirmation, etc..
        /// </summary>
        private const Int32 ERROR_AUTHENTICATION_FAILURE = 11;

        /// <summary>
        /// not authorized to operate
        /// </summary>
        private const Int32 ERROR_PERMISSION = 12;

        /// <summary>
        /// object to operate cannot be found. individual error of API ID unspecified, etc..
        /// </summary>
        private const Int32 ERROR_NOTFOUND = 13;

        /// <summary>
        /// login required to operate (the user does not belong session with 
        /// </summary>
        private const Int32 ERROR_NOT_LOGGED_IN = 14;

        /// <summary>
        /// does not use EPM server (can not operate
        /// </summary>
        private const Int32 ERROR_NOT_USE_EPM_SERVER = 15;

        /// <summary>
        /// license error (Man-hour Management service is disabled, etc.)
        /// </summary>
        private const Int32 ERROR_LICENSE = 16;

        /// <summary>
        /// project is lock and cannot operate
        /// </summary>
        private const Int32 ERROR_PROJECT_LOCKED = 17;

        /// <summary>
        /// since we are in the month after the input period restricted month, we can operate.
        /// </summary>
        private const Int32 ERROR_INPUT_CLOSED_MONTH = 18;

        /// <summary>
        /// imported CSV is invalid. can not be interpreted on format
        /// </summary>
        private const Int32 ERROR_CSV_DATA = 19;

        /// <summary>
        /// project to operate can not be found
        /// </summary>
        private const Int32 ERROR_NO_SUCH_PROJECT = 20;

        /// <summary>
        /// imported schedule template can not be found
        /// </summary>
        private const Int32 ERROR_NO_SUCH_TEMPLATE = 21;

        /// <summary>
        /// specified project does not without the latest schedule, need to import a new schedule first.
        /// </summary>
        private const Int32 ERROR_NO_LATEST_SCHEDULE = 22;

        /// <summary>
        /// specified project schedule has been checked out to the other user. need to check it
        /// </summary>
        private const Int32 ERROR_ALREADY_CHECKED_OUT = 23;

        /// <summary>
        /// specified project schedule has not been checked out. need to check it for
        /// </summary>
        private const Int32 ERROR_NOT_CHECKED_OUT = 24;

        /// <summary>
        /// missing required field
        /// </summary>
        private const Int32 ERROR_MISSING_REQUIRED_FIELD = 25;

        /// <summary>
        /// specified project issue is locked and cannot operate.
        /// </summary>
        private const Int32 ERROR_PROJECT_ITEM_LOCKED = 26;

        /// <summary>
        /// invalid field value
        /// </summary>
        private const Int32 ERROR_INVALID_FIELD_VALUE = 27;

        #endregion
        #endregion
    }
}
