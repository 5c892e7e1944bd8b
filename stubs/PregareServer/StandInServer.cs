// Stand-in for the PREGARE server, not the real server: it answers the requests that the client
// library in src/ sends, keeps its records in memory and computes every answer from the seed data
// in data.xml and from what earlier requests changed.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace PregareServer {

    /// <summary>
    /// The stand-in server: an HttpListener that serves the PREGARE XML API under one base URL.
    /// Requests are handled one at a time on one thread, so the records need no locking.
    /// </summary>
    public partial class StandInServer {

        /// <summary>name of the session cookie</summary>
        private const string SESSION_COOKIE = "PREGARESESSION";

        /// <summary>path that every API request has below the base URL</summary>
        private const string TEMPLATE_PATH = "/app/template/xml,";

        private readonly HttpListener listener = new HttpListener();

        /// <summary>path of the base URL, without a trailing slash</summary>
        private readonly string basePath;

        /// <summary>USER:PASSWORD that every request must carry, or null</summary>
        private readonly string basicAuth;

        /// <summary>all records, as loaded from the seed file and changed since</summary>
        private readonly XElement data;

        /// <summary>handlers by action name, or by template name where the path has no action</summary>
        private readonly Dictionary<string, Func<Call, object>> handlers;

        /// <summary>logged-in users by session id</summary>
        private readonly Dictionary<string, XElement> sessions = new Dictionary<string, XElement>();

        private Thread thread;

        /// <summary>set by Stop before the listener closes</summary>
        private volatile bool stopping;

        /// <summary>
        /// Creates a server for the given base URL; dataFile defaults to the data.xml in the
        /// program's folder, and basicAuth (USER:PASSWORD) makes every request need those credentials.
        /// </summary>
        public StandInServer(string url, string dataFile = null, string basicAuth = null) {
            var prefix = url.TrimEnd('/') + "/";
            // The whole host is served, so that a path outside the base URL gets 404.
            listener.Prefixes.Add(new Uri(prefix).GetLeftPart(UriPartial.Authority) + "/");
            BaseUrl = prefix.TrimEnd('/');
            basePath = new Uri(prefix).AbsolutePath.TrimEnd('/');
            this.basicAuth = basicAuth;
            if (basicAuth != null) {
                listener.AuthenticationSchemes = AuthenticationSchemes.Basic;
                listener.Realm = "PREGARE";
            }
            data = XElement.Load(dataFile ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.xml"));
            handlers = new Dictionary<string, Func<Call, object>> {
                { "LoginUser", LogIn },
                { "LogoutUser", LogOut },
                { "GetSettings.vm", GetSettings },
                { "SearchCostItems.vm", SearchCostItems },
                { "SearchConditions.vm", SearchConditions },
                { "SearchBusinessCategories.vm", SearchBusinessCategories },
                { "SearchManHourEntryResources.vm", SearchManHourEntryResources },
                { "SearchScheduleTemplates.vm", SearchScheduleTemplates },
                { "SearchProjects.vm", SearchProjects },
                { "SearchManHourEntryProjects.vm", SearchManHourEntryProjects },
                { "XmlExpenseClaimCreateAction", CreateExpenseClaim },
                { "GetExpenseClaim.vm", GetExpenseClaim },
                { "SearchExpenseClaims.vm", SearchExpenseClaims },
                { "XmlExpenseClaimUpdateAction", UpdateExpenseClaim },
                { "XmlExpenseClaimDeleteAction", DeleteExpenseClaim },
                { "SearchExpenses.vm", SearchExpenses },
                { "XmlExpenseUpdateAction", UpdateExpenses },
                { "XmlExpenseClaimAndExpenseUpdateAction", UpdateExpenseClaimAndExpenses },
                { "HasExpenseEntryPermission.vm", call => Permit(call, "expenseEntry") },
                { "HasManHourTabPermission.vm", call => Permit(call, "manHourEntry") },
                { "SearchManHours.vm", SearchManHours },
                { "XmlManHourUpdateAction", UpdateManHours },
                { "XmlUploadProjectCsvAction", call => UpsertByCsv(call, "Projects", "Project") },
                { "XmlUploadProgramCsvAction", call => UpsertByCsv(call, "Programs", "Program") },
                { "XmlUploadBudgetCsvAction", UploadBudgets },
                { "XmlUploadRevenueCsvAction", UploadRevenues },
                { "XmlUploadExpenseCsvAction", UploadExpenses },
                { "XmlUploadManHourCsvAction", UploadManHours },
                { "XmlScheduleCheckOutAction", ScheduleCheckOut },
                { "XmlScheduleDownloadAction", ScheduleDownload },
                { "GetProjectItem.vm", GetProjectItem },
                { "SearchProjectItems.vm", SearchProjectItems },
                { "XmlProjectItemCreateAction", CreateProjectItem },
                { "XmlProjectItemUpdateAction", UpdateProjectItem },
                { "XmlProjectItemDeleteAction", DeleteProjectItem }
            };
        }

        /// <summary>
        /// The URL to give Login: the base URL without a trailing slash.
        /// </summary>
        public string BaseUrl { get; private set; }

        /// <summary>
        /// Starts listening and serving on a background thread.
        /// </summary>
        public void Start() {
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
        }

        /// <summary>
        /// Stops listening and waits for the serving thread to end.
        /// </summary>
        public void Stop() {
            stopping = true;
            listener.Close();
            thread.Join();
        }

        private void Serve() {
            while (true) {
                HttpListenerContext context;
                try {
                    context = listener.GetContext();
                } catch (Exception) when (stopping) {
                    return;
                }
                try {
                    Handle(context);
                } catch (Exception e) {
                    Console.Error.WriteLine(e);
                    context.Response.Abort();
                }
            }
        }

        private void Handle(HttpListenerContext context) {
            var response = context.Response;
            var identity = context.User == null ? null : context.User.Identity as HttpListenerBasicIdentity;
            if (basicAuth != null && (identity == null || identity.Name + ":" + identity.Password != basicAuth)) {
                response.StatusCode = 401;
                response.AddHeader("WWW-Authenticate", "Basic realm=\"PREGARE\"");
                response.Close();
                return;
            }
            var path = context.Request.Url.AbsolutePath;
            Func<Call, object> handler = null;
            if (path.StartsWith(basePath + TEMPLATE_PATH)) {
                var name = path.Substring(basePath.Length + TEMPLATE_PATH.Length);
                var action = name.IndexOf("/action/");
                handlers.TryGetValue(action < 0 ? name : name.Substring(action + "/action/".Length), out handler);
            }
            if (handler == null) {
                response.StatusCode = 404;
                response.Close();
                return;
            }

            var call = new Call { Form = ReadForm(context.Request), Response = response };
            var cookie = context.Request.Cookies[SESSION_COOKIE];
            if (cookie != null && sessions.TryGetValue(cookie.Value, out call.User)) {
                call.SessionId = cookie.Value;
            }
            var result = new XElement("Result", new XAttribute("value", "OK"));
            object content;
            try {
                if (call.User == null && handler != handlers["LoginUser"]) {
                    throw new Fault(14, "not logged in");
                }
                content = handler(call);
                var records = content as IEnumerable<XElement>;
                if (records != null) {
                    content = records.ToList();
                }
            } catch (Fault fault) {
                result.SetAttributeValue("value", "NG");
                result.SetAttributeValue("reason", fault.Reason);
                content = fault.Message;
            }
            if (call.File != null) {
                Write(response, "application/octet-stream", call.File);
                return;
            }
            if (content is string) {
                result.Add(content);
                content = null;
            }
            var document = new XElement("Response", result, content);
            Write(response, "text/xml; charset=utf-8",
                Encoding.UTF8.GetBytes(document.ToString(SaveOptions.DisableFormatting)));
        }

        private static void Write(HttpListenerResponse response, string contentType, byte[] body) {
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        /// <summary>
        /// Reads a form-urlencoded UTF-8 body; a repeated key keeps all its values.
        /// </summary>
        private static NameValueCollection ReadForm(HttpListenerRequest request) {
            var form = new NameValueCollection();
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) {
                body = reader.ReadToEnd();
            }
            foreach (var pair in body.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)) {
                var equals = pair.IndexOf('=');
                var key = equals < 0 ? pair : pair.Substring(0, equals);
                form.Add(WebUtility.UrlDecode(key), equals < 0 ? "" : WebUtility.UrlDecode(pair.Substring(equals + 1)));
            }
            return form;
        }

        #region records

        /// <summary>the container of one kind of record, made when missing</summary>
        private XElement Table(string name) {
            var table = data.Element(name);
            if (table == null) {
                table = new XElement(name);
                data.Add(table);
            }
            return table;
        }

        /// <summary>the record of the table with that id, or null</summary>
        private XElement Record(string table, int id) {
            return Table(table).Elements().FirstOrDefault(e => (int)e.Attribute("id") == id);
        }

        /// <summary>the record of the table with that id; unknown is the given reason</summary>
        private XElement Existing(string table, int id, int reason) {
            var record = Record(table, id);
            if (record == null) {
                throw new Fault(reason, "no such record of " + table + ": " + id);
            }
            return record;
        }

        /// <summary>sets the code and name of the source as prefixCode and prefixName of the record</summary>
        private static void SetCodeAndName(XElement record, string prefix, XElement source) {
            record.SetAttributeValue(prefix + "Code", source.Attribute("code").Value);
            record.SetAttributeValue(prefix + "Name", source.Attribute("name").Value);
        }

        /// <summary>the record of the table with that code, or null</summary>
        private XElement RecordByCode(string table, string code) {
            return Table(table).Elements().FirstOrDefault(e => (string)e.Attribute("code") == code);
        }

        private int NextId(string table) {
            return Table(table).Elements().Select(e => (int)e.Attribute("id")).DefaultIfEmpty(0).Max() + 1;
        }

        private string Setting(string name) {
            return (string)data.Element("Settings").Attribute(name);
        }

        private static bool IsLocked(XElement record) {
            var flag = (string)record.Attribute("lockedFlag");
            return flag == "1" || flag == "true";
        }

        /// <summary>a copy of the record without the named attributes</summary>
        private static XElement Strip(XElement record, params string[] names) {
            var copy = new XElement(record);
            foreach (var name in names) {
                copy.SetAttributeValue(name, null);
            }
            return copy;
        }

        /// <summary>the value of an attribute of the record, or of one of its custom attributes</summary>
        private static string Field(XElement record, string name) {
            var attribute = record.Attribute(name);
            if (attribute != null) {
                return attribute.Value;
            }
            var custom = Custom(record, name);
            return custom == null ? null : (string)custom.Attribute("value");
        }

        /// <summary>the custom attribute of the record with that name, or null</summary>
        private static XElement Custom(XElement record, string name) {
            return record.Elements("Attributes").Elements().FirstOrDefault(a => (string)a.Attribute("name") == name);
        }

        /// <summary>
        /// Sets a custom attribute of the record, adding it with the given type when missing.
        /// </summary>
        private static void SetCustom(XElement record, string name, string type, string value) {
            var attributes = record.Element("Attributes");
            if (attributes == null) {
                attributes = new XElement("Attributes");
                record.Add(attributes);
            }
            var custom = Custom(record, name);
            if (custom == null) {
                attributes.Add(new XElement("Attribute", new XAttribute("name", name),
                    new XAttribute("type", type), new XAttribute("value", value)));
            } else {
                custom.SetAttributeValue("value", value);
            }
        }

        /// <summary>
        /// a copy of the record with the named custom attributes that its kind defines in types,
        /// empty where the record holds no value
        /// </summary>
        private static XElement WithAttributes(XElement record, string[] names, IDictionary<string, string> types,
            params string[] strip) {
            var copy = Strip(record, strip);
            copy.Elements("Attributes").Remove();
            copy.Add(new XElement("Attributes", names.Where(types.ContainsKey).Distinct().Select(name =>
                new XElement("Attribute", new XAttribute("name", name), new XAttribute("type", types[name]),
                    new XAttribute("value", (string)Custom(record, name)?.Attribute("value") ?? "")))));
            return copy;
        }

        #endregion

        #region values

        private static string FormatDate(DateTime date) {
            return date.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
        }

        internal static bool TryDate(string s, out DateTime date) {
            return DateTime.TryParseExact(s, "yyyy/MM/dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
        }

        private static bool IsYearMonth(string s) {
            DateTime month;
            return DateTime.TryParseExact(s, "yyyy/MM", CultureInfo.InvariantCulture, DateTimeStyles.None, out month);
        }

        /// <summary>
        /// The stored form of a value of one of the attribute types, or null if it doesn't fit the
        /// type. Dates take yyyy/MM/dd with or without the time and are stored with it.
        /// </summary>
        internal static string Normalize(string type, string value) {
            if (type == "String" || value == "") {
                return value;
            }
            long whole;
            double real;
            DateTime date;
            switch (type) {
                case "Integer":
                case "Long":
                    var fits = long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out whole)
                        && (type == "Long" || (whole >= int.MinValue && whole <= int.MaxValue));
                    return fits ? whole.ToString(CultureInfo.InvariantCulture) : null;
                case "Double":
                    return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out real)
                        ? real.ToString(CultureInfo.InvariantCulture) : null;
                case "Boolean":
                    var lower = value.ToLowerInvariant();
                    return lower == "true" || lower == "1" ? "true" : lower == "false" || lower == "0" ? "false" : null;
                case "Date":
                case "Timestamp":
                    return DateTime.TryParseExact(value, new[] { "yyyy/MM/dd", "yyyy/MM/dd HH:mm:ss" },
                        CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
                        ? date.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) : null;
            }
            return null;
        }

        #endregion
    }

    /// <summary>
    /// One request: its form parameters, the session's user and what the answer carries.
    /// </summary>
    internal class Call {
        public NameValueCollection Form;
        public HttpListenerResponse Response;
        public XElement User;
        public string SessionId;

        /// <summary>set by a download: the answer is this file instead of XML</summary>
        public byte[] File;

        public string Text(string name) {
            return Form[name];
        }

        public bool Has(string name) {
            return Form[name] != null;
        }

        public string[] All(string name) {
            return Form.GetValues(name) ?? new string[0];
        }

        /// <summary>True when the parameter is True, in any letter case.</summary>
        public bool Flag(string name) {
            return string.Equals(Form[name], "True", StringComparison.OrdinalIgnoreCase);
        }

        public int Int(string name) {
            return int.Parse(Number(name, "Integer"), CultureInfo.InvariantCulture);
        }

        public long Long(string name) {
            return long.Parse(Number(name, "Long"), CultureInfo.InvariantCulture);
        }

        public double Double(string name) {
            return double.Parse(Number(name, "Double"), CultureInfo.InvariantCulture);
        }

        /// <summary>the parameter's value as a number of the type; one that isn't is reason 1</summary>
        private string Number(string name, string type) {
            var value = string.IsNullOrEmpty(Form[name]) ? null : StandInServer.Normalize(type, Form[name]);
            if (value == null) {
                throw new Fault(1, name + ": not a number: " + Form[name]);
            }
            return value;
        }

        public DateTime Date(string name) {
            DateTime value;
            if (!StandInServer.TryDate(Form[name], out value)) {
                throw new Fault(1, name + ": not a date: " + Form[name]);
            }
            return value;
        }

        /// <summary>the date of an optional parameter, or null when it isn't sent</summary>
        public DateTime? OptionalDate(string name) {
            return Has(name) ? Date(name) : (DateTime?)null;
        }
    }

    /// <summary>
    /// An error answer: the reason code of the Result element and its detail text.
    /// </summary>
    internal class Fault : Exception {
        public readonly int Reason;

        public Fault(int reason, string detail)
            : base(detail) {
            Reason = reason;
        }
    }
}
