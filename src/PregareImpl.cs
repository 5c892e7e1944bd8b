/*
 * Wraps a remote XML-over-HTTP API for expense claims, man-hours, projects, cost items, search
 * conditions, resources, settings, CSV uploads, schedules and project items. The API methods turn
 * their arguments into lists of named RequestParam values, often with indexed names such as
 * amount[0]. They pass these with a fixed relative path to CallPregare, or to CallPregareRaw for
 * the schedule download. Both refuse any path but the login one until loggedIn is set, then
 * forward the request to the single httpClient. Private readers find reply elements by tag name
 * and map their attributes into model objects through the shared Parse helpers. Login must run
 * first, because it sets the base URL and proxy and raises loggedIn; Logout clears the flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using ZalriTra.Pregare.impl;

namespace ZalriTra.Pregare {

    /// <summary>
    /// Client for the Pregare XML-over-HTTP API. Every call except login needs a prior successful
    /// Login on this instance, because the logged-in flag is kept per instance until Logout
    /// clears it. One instance holds one HTTP client and therefore one session, so
    /// concurrent use from several threads is not coordinated here.
    /// </summary>
    public class PregareImpl : IPregare {

        /// <summary>HTTP クライアント</summary>
        private readonly IHttpClient httpClient = new HttpClient();

        /// <summary>
        /// Equals default(DateTime), whose Ticks is 0. ParseDate returns it for a null or empty
        /// date. GetManHourList treats Ticks 0 as "no date" and leaves that parameter out, so a
        /// date read back empty can be passed straight back in as "no filter".
        /// </summary>
        private static readonly DateTime nullDateTime = new DateTime();

        /// <summary>ログインURL</summary>
        private const string LOGIN_URL = "/app/template/xml,LogIn.vm/action/LoginUser";

        /// <summary>
        /// Sent only by Logout, and only while loggedIn is still true, so it passes the login guard
        /// in CallPregare.
        /// </summary>
        private const string LOGOUT_URL = "/app/template/xml,Logout.vm/action/LogoutUser";

        /// <summary>
        /// Paired with the ResultWithExpenseClaimId template. CreateExpenseClaim and
        /// UpdateExpenseClaimAndExpenses read the id from the first ExpenseClaim element of that
        /// reply.
        /// </summary>
        private const string CREATE_EXPENSE_CLAIM_URL = "/app/template/xml,ResultWithExpenseClaimId.vm/action/XmlExpenseClaimCreateAction";

        private const string DELETE_EXPENSE_CLAIM_URL = "/app/template/xml,Result.vm/action/XmlExpenseClaimDeleteAction";

        private const string GET_EXPENSE_CLAIM_URL = "/app/template/xml,GetExpenseClaim.vm";

        /// <summary>
        /// Both GetExpenseClaimList overloads use this path; one sends userId only, the other adds
        /// dateFrom and dateTo.
        /// </summary>
        private const string GET_EXPENSE_CLAIM_LIST_URL = "/app/template/xml,SearchExpenseClaims.vm";

        private const string UPDATE_EXPENSE_CLAIM_URL = "/app/template/xml,Result.vm/action/XmlExpenseClaimUpdateAction";

        private const string GET_EXPENSE_LIST_URL = "/app/template/xml,SearchExpenses.vm";

        /// <summary>
        /// Used by UpdateExpenses, which sends per-expense fields with an index suffix, such as
        /// lineNumber[0] and lineNumber[1].
        /// </summary>
        private const string UPDATE_EXPENSES_URL = "/app/template/xml,Result.vm/action/XmlExpenseUpdateAction";

        private const string UPDATE_EXPENSE_CLAIM_AND_EXPENSES_URL = "/app/template/xml,ResultWithExpenseClaimId.vm/action/XmlExpenseClaimAndExpenseUpdateAction";

        /// <summary>
        /// Permission probe: HasExpenseEntryPermission ignores the reply body and only looks at
        /// whether the call throws PregareInvalidPermissionException.
        /// </summary>
        private const string HAS_EXPENSE_ENTRY_PERMISSION_URL = "/app/template/xml,HasExpenseEntryPermission.vm";

        /// <summary>
        /// GetProjectList and GetProjectListByCode share this path and differ only in sending
        /// conditionId or projectCode.
        /// </summary>
        private const string GET_PROJECT_LIST_URL = "/app/template/xml,SearchProjects.vm";

        private const string GET_COST_ITEM_LIST_URL = "/app/template/xml,SearchCostItems.vm";

        /// <summary>
        /// GetProjectConditionList and GetResourceConditionList share this path and are told apart
        /// by the objectName parameter.
        /// </summary>
        private const string GET_CONDITION_LIST_URL = "/app/template/xml,SearchConditions.vm";

        private const string GET_MAN_HOUR_LIST_URL = "/app/template/xml,SearchManHours.vm";

        private const string UPDATE_MAN_HOURS_URL = "/app/template/xml,Result.vm/action/XmlManHourUpdateAction";

        private const string HAS_MAN_HOUR_ENTRY_PERMISSION_URL = "/app/template/xml,HasManHourTabPermission.vm";

        /// <summary>
        /// Both GetManHourProjectList overloads use this path; only one of them adds
        /// attributeNames.
        /// </summary>
        private const string GET_MAN_HOUR_PROJECT_LIST_URL = "/app/template/xml,SearchManHourEntryProjects.vm";

        private const string GET_MAN_HOUR_RESOURCE_LIST_URL = "/app/template/xml,SearchManHourEntryResources.vm";

        private const string GET_BUSINESS_CATEGORY_LIST_URL = "/app/template/xml,SearchBusinessCategories.vm";

        private const string GET_SETTINGS_URL = "/app/template/xml,GetSettings.vm";

        // program
        private const string UPLOAD_PROGRAM_CSV_URL = "/app/template/xml,CsvResult.vm/action/XmlUploadProgramCsvAction";

        // project
        private const string UPLOAD_PROJECT_CSV_URL = "/app/template/xml,CsvResult.vm/action/XmlUploadProjectCsvAction";

        // budget
        private const string UPLOAD_BUDGET_CSV_URL = "/app/template/xml,CsvResult.vm/action/XmlUploadBudgetCsvAction";
        
        // revenue
        private const string UPLOAD_REVENUE_CSV_URL = "/app/template/xml,CsvResult.vm/action/XmlUploadRevenueCsvAction";

        // expense
        private const string UPLOAD_EXPENSE_CSV_URL = "/app/template/xml,CsvResult.vm/action/XmlUploadExpenseCsvAction";

        // man hour
        private const string UPLOAD_MANHOUR_CSV_URL = "/app/template/xml,CsvResult.vm/action/XmlUploadManHourCsvAction";

        // schedule
        private const string GET_SCHEDULE_TEMPLATE_LIST_URL = "/app/template/xml,SearchScheduleTemplates.vm";
        /// <summary>
        /// ScheduleCheckOut does not read the reply, so a call that returns without an exception is
        /// the only sign of success.
        /// </summary>
        private const string SCHEDULE_CHECKOUT_URL = "/app/template/xml,Result.vm/action/XmlScheduleCheckOutAction";
        /// <summary>
        /// Fetched through CallPregareRaw, not CallPregare, because the reply may be a binary file
        /// instead of an XML document.
        /// </summary>
        private const string SCHEDULE_DOWNLOAD_URL = "/app/template/xml,Result.vm/action/XmlScheduleDownloadAction";

        // project item
        private const string GET_PROJECT_ITEM_URL = "/app/template/xml,GetProjectItem.vm";
        /// <summary>
        /// GetProjectItemList returns every ProjectItem element of the reply. The single-item,
        /// create and update calls take only the first one.
        /// </summary>
        private const string GET_PROJECT_ITEM_LIST_URL = "/app/template/xml,SearchProjectItems.vm";
        private const string CREATE_PROJECT_ITEM_URL = "/app/template/xml,Result.vm/action/XmlProjectItemCreateAction";
        private const string UPDATE_PROJECT_ITEM_URL = "/app/template/xml,Result.vm/action/XmlProjectItemUpdateAction";
        private const string DELETE_PROJECT_ITEM_URL = "/app/template/xml,Result.vm/action/XmlProjectItemDeleteAction";

        /// <summary>ログイン中かどうか</summary>
        private bool loggedIn = false;

        /// <summary>プロキシURL</summary>
        private string proxyUrl;

        //----------------------------------------------------------------------
        //  PregareImpl の実装

        #region Private methods

        private XmlDocument CallPregare(string url, params RequestParam[] requestParams) {
            // Login guard: while loggedIn is false, only the login path may go out. Because Logout
            // clears the flag, a call after Logout throws here before any network traffic.
            if (!IsLoggedIn() && url != LOGIN_URL) {
                throw new PregareNotLoggedInException();
            }
            // The single httpClient carries the base URL, proxy, credential and timeout set
            // earlier, so every request made through this method uses that shared configuration.
            return httpClient.CallPregare(url, requestParams);
        }

        /// <summary>
        /// Same login guard as CallPregare, but it returns the HttpWebResponse unparsed.
        /// ScheduleDownload can then check the content type and stream a file, and it owns the
        /// response object.
        /// </summary>
        private HttpWebResponse CallPregareRaw(string url, params RequestParam[] requestParams) {
            if (!IsLoggedIn() && url != LOGIN_URL) {
                throw new PregareNotLoggedInException();
            }
            return httpClient.CallPregareRaw(url, requestParams);
        }

        private string GetCsvResultFromXml(XmlDocument document) {
            // Joins the text of all Result elements in document order, one per line. A reply with
            // no Result element gives an empty string.
            XmlNodeList nl = document.GetElementsByTagName("Result");
            StringBuilder csv = new StringBuilder();
            foreach (XmlNode elem in nl) {
                csv.AppendLine(elem.InnerText);
            }
            // Removing every CR and then turning each LF into CRLF makes line endings uniform
            // whatever the platform's NewLine is. Example: InnerText "a\r\nb" plus AppendLine's
            // terminator becomes "a\nb\n", then "a\r\nb\r\n", with no doubled CR.
            csv.Replace("\r", "");
            csv.Replace("\n", "\r\n");
            return csv.ToString();
        }

        /// <summary>
        /// Turns Attribute nodes into a map from name to typed value. Each node must carry name,
        /// value and type attributes, because a missing one makes the indexer return null and
        /// .Value throw. A repeated name keeps the later node's value, since the dictionary indexer
        /// overwrites.
        /// </summary>
        private Dictionary<string, object> GetAttributeList(XmlNodeList nodeList) {

            Dictionary<string, object> expando = new Dictionary<string, object>();

            foreach (XmlNode node in nodeList) {
                System.Xml.XmlAttributeCollection attributes = node.Attributes;
                string name = attributes["name"].Value;
                string value = attributes["value"].Value;
                string type = attributes["type"].Value;
                expando[name] = ParseAttribute(value, type);
            }

            return expando;
        }

        private object ParseAttribute(string value, string type) {
            // Type "String" returns the raw text even when it is empty. For any other type an
            // empty value becomes null before parsing, so "" with type "Integer" yields null, not
            // a FormatException.
            if (type == "String") {
                return value;
            } else if (value == "") {
                return null;
            } else if (type == "Date" || type == "Timestamp") {
                // Date and Timestamp need the full date-and-time pattern with seconds, parsed with
                // invariant culture. A date-only value throws FormatException here, whereas
                // ParseDate expects date only.
                return DateTime.ParseExact(value, "yyyy/MM/dd HH':'mm':'ss", System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.None);
            } else if (type == "Double") {
                return ParseDouble(value);
            } else if (type == "Integer") {
                return ParseInt(value);
            } else if (type == "Long") {
                return ParseLong(value);
            } else if (type == "Boolean") {
                // Boolean goes through ParseBool, so any text other than "1" or a case-insensitive
                // "true", for example "0" or "yes", yields false.
                return ParseBool(value);
            }
            // An unknown type name stops the read instead of passing the text through. An
            // Attribute with an unlisted type therefore makes the whole Project or ProjectItem
            // conversion throw PregareException.
            throw new PregareException("Unexpected attribute type (" + type + ")");
        }

        /// <summary>
        /// int.Parse uses the current culture and throws on empty or non-numeric text. Integer
        /// attributes read through here must be present and filled.
        /// </summary>
        private int ParseInt(string s) {
            return int.Parse(s);
        }

        private long ParseLong(string s) {
            // Unlike ParseInt and ParseDouble, text that is not a number, the empty string
            // included, becomes 0 here. Only FormatException is caught, so a value too large for
            // long still throws OverflowException.
            try {
                return long.Parse(s);
            } catch (FormatException) {
                return 0;
            }
        }

        /// <summary>
        /// double.Parse uses the current thread culture, so the decimal separator it accepts
        /// follows that culture's settings.
        /// </summary>
        private double ParseDouble(string s) {
            return double.Parse(s);
        }

        private bool ParseBool(string s) {
            // Exactly "1" or "true" in any letter case gives true. "TRUE" is true; "0", "", "yes"
            // and null are false. The method never throws.
            return s == "1" || string.Compare(s, "true", true) == 0;
        }

        private DateTime ParseDate(string s) {
            // A null or empty string maps to nullDateTime instead of throwing. Any other value
            // must be date only in yyyy/MM/dd. With a null provider, ParseExact takes the date
            // separator from the current culture.
            if (string.IsNullOrEmpty(s)) {
                return nullDateTime;
            }
            return DateTime.ParseExact(s, "yyyy/MM/dd", null);
        }
        #endregion

        #region Properties of IWebIntelli

        // for 1.0.1.1
        /// <summary>プロキシのホスト名</summary>
        public string ProxyUrl {
            get {
                return proxyUrl;
            }
            set {
                proxyUrl = value;
                // Setting the URL also replaces the Proxy object. Null or empty clears it,
                // anything else builds a WebProxy from the string. A later Proxy assignment wins
                // until ProxyUrl is set again; ProxyUrl itself is not updated from Proxy.
                if (string.IsNullOrEmpty(proxyUrl)) {
                    Proxy = null;
                } else {
                    Proxy = new WebProxy(proxyUrl);
                }
            }
        }

        /// <summary>プロキシ</summary>
        public WebProxy Proxy {
            // Proxy, CertificatePolicy, Credential and Timeout are read from and written to
            // httpClient; this class keeps no copy of them.
            get { return httpClient.Proxy; }
            set { httpClient.Proxy = value; }
        }

        /// <summary>
        /// 証明書の検証に使用する ICertificatePolicy クラスのインスタンス
        /// </summary>
        /// <seealso cref="System.ServicePointManager.CertificatePolicy">System.ServicePointManager.CertificatePolicy</seealso>
        public ICertificatePolicy CertificatePolicy {
            get { return httpClient.CertificatePolicy; }
            set { httpClient.CertificatePolicy = value; }
        }

        /// <summary>
        /// Pregareへのアクセスに使用する認証情報
        /// </summary>
        public NetworkCredential Credential {
            get { return httpClient.Credential; }
            set { httpClient.Credential = value; }
        }

        /// <summary>
        /// Pregareからの応答を待機するタイムアウト時間のミリ秒数
        /// </summary>
        public int Timeout {
            get { return httpClient.Timeout; }
            set { httpClient.Timeout = value; }
        }

        #endregion

        // for 1.0.1.2
        /// <summary>
        /// 集計用原価科目を表す数値
        /// </summary>
        public int AGGREGATION_COST_ITEM {
            // These cost-item codes are compared only inside GetCostItemList, which turns them
            // into a different server value instead of sending them unchanged.
            get { return 1; }
        }

        /// <summary>
        /// 内訳用原価科目を表す数値
        /// </summary>
        public int NOT_AGGREGATION_COST_ITEM {
            get { return 2; }
        }

        /// <summary>
        /// 集計用、内訳用両方の原価科目を表す数値
        /// </summary>
        public int BOTH_COST_ITEM {
            get { return 3; }
        }

        /// <summary>
        /// 公開検索条件を表す文字列
        /// </summary>
        public string PUBLIC_PUBLICITY_CONDITION {
            get { return "PUBLIC"; }
        }

        /// <summary>
        /// 個人検索条件を表す文字列
        /// </summary>
        public string PRIVATE_PUBLICITY_CONDITION {
            get { return "PRIVATE"; }
        }

        /// <summary>
        /// 時間区分「通常」を表す数値
        /// </summary>
        public int NORMAL_TIME_CATEGORY {
            // Time-category codes are not translated. UpdateManHours sends each
            // ManHour.TimeCategory as given, and GetManHourList sends the requested code, except
            // for ALL_TIME_CATEGORY.
            get { return 0; }
        }

        /// <summary>
        /// 時間区分「残業」を表す数値
        /// </summary>
        public int OVERTIME_TIME_CATEGORY {
            get { return 1; }
        }

        /// <summary>
        /// 時間区分「深夜」を表す数値
        /// </summary>
        public int NIGHTLY_TIME_CATEGORY {
            get { return 2; }
        }

        /// <summary>
        /// 時間区分「休日」を表す数値
        /// </summary>
        public int HOLIDAY_TIME_CATEGORY {
            get { return 3; }
        }

        /// <summary>
        /// 時間区分「すべて」を表す数値
        /// </summary>
        public int ALL_TIME_CATEGORY {
            // Never sent to the server: GetManHourList treats this value as "all categories" and
            // omits the timeCategory parameter.
            get { return 4; }
        }

        // for 1.0.1.5
        /// <summary>
        /// 工数集計基準「時間区分」を表す数値
        /// </summary>
        public int TIME_CATEGORY_MAN_HOUR {
            get { return 0; }
        }

        /// <summary>
        /// 工数集計基準「業区」を表す数値
        /// </summary>
        public int BUSINESS_CATEGORY_MAN_HOUR {
            get { return 1; }
        }

        /// <summary>
        /// 新規入力モードを表す文字列
        /// </summary>
        public string NEW_MODE {
            // Sent word for word as the mode parameter by UpdateExpenseClaimAndExpenses. This
            // class does not check that the argument is one of these two strings.
            get { return "NEW"; }
        }

        /// <summary>
        /// 更新入力モードを表す文字列
        /// </summary>
        public string UPDATE_MODE {
            get { return "UPDATE"; }
        }

        //----------------------------------------------------------------------
        // PregareImpl の実装

        #region Methods of IPregare

        #region Common

        // for 1.0.1.1

        /// <summary>
        /// Pregareにログインして、ログイン中ユーザ情報を取得します。<br/>
        /// 引数のURLは、Pregareトップ画面のブラウザのアドレスバーに表示されているURLの '/app' より前のアドレスを入力してください。
        /// </summary>
        /// <param name="username">[in] ユーザID</param>
        /// <param name="password">[in] パスワード</param>
        /// <param name="baseUrl">[in] PregareのURL</param>
        /// <param name="proxyUrl">[in] プロキシのホスト名、省略するとプロキシを使用しない</param>
        /// <returns>ユーザ情報</returns>
        public LoginUser Login(string username, string password, string baseUrl, string proxyUrl = null) {

            // The proxy is set before any argument check. A Login that throws for a missing URL or
            // user still changes the proxy, and a call without proxyUrl clears a proxy configured
            // earlier.
            ProxyUrl = proxyUrl;

            // Only the base URL and user name are checked here. An empty or null password is
            // passed on as it is.
            if (string.IsNullOrEmpty(baseUrl)) {
                throw new PregareInvalidUrlException();
            }
            if (string.IsNullOrEmpty(username)) {
                throw new PregareInvalidUserException();
            }

            // Every path constant is relative and starts with /app, so the base URL must be on
            // httpClient before the first request.
            httpClient.BaseUrl = baseUrl;

            // ログイン
            XmlDocument response = CallPregare(LOGIN_URL,
                new RequestParam("username", username),
                new RequestParam("password", password),
                new RequestParam("xmlLogin", "true"));
            // Set only after the login request returns, so if it throws the instance stays logged
            // out. Calling Login again while logged in sends a new login request without logging
            // out first.
            loggedIn = true;

            // Reads the first User element of the reply. If there is none, nl[0] is null and
            // GetUserFromXmlNode fails when it reads its attributes.
            return GetLoginUserFromXml(response);
        }

        private LoginUser GetLoginUserFromXml(XmlDocument document) {
            XmlNodeList nl = document.GetElementsByTagName("User");
            return GetUserFromXmlNode(nl[0]);
        }

        private LoginUser GetUserFromXmlNode(XmlNode elem) {
            var attributes = elem.Attributes;
            var user = new LoginUser();
            // Every attribute except resourceCode is required: a missing one makes the indexer
            // return null and .Value throw. Without resourceCode, ResourceCode keeps its default.
            user.Id = ParseInt(attributes["id"].Value);
            user.LoginName = attributes["loginName"].Value;
            user.FirstName = attributes["firstName"].Value;
            user.LastName = attributes["lastName"].Value;
            user.EMail = attributes["email"].Value;
            user.Company = attributes["company"].Value;
            user.Section = attributes["section"].Value;
            user.Title = attributes["title"].Value;
            user.EmployeeCode = attributes["employeeCode"].Value;
            // for 1.0.1.2
            if (attributes["resourceCode"] != null) {
                user.ResourceCode = attributes["resourceCode"].Value;
            }
            return user;
        }

        /// <summary>
        /// Pregareからログアウトします。
        /// </summary>
        public void Logout() {
            // Calling Logout when not logged in does nothing. loggedIn is reset afterwards, so
            // further calls fail at the local guard without reaching the server.
            if (IsLoggedIn()) {
                // If the logout request throws, loggedIn stays true, so the instance still counts
                // as logged in and Logout can be tried again.
                CallPregare(LOGOUT_URL);
                loggedIn = false;
            }
        }

        /// <summary>
        /// Pregareにログイン済みなら <c>true</c>、それ以外なら <c>false</c> を返します。
        /// </summary>
        /// <returns>ログイン済みなら <c>true</c>、それ以外なら <c>false</c></returns>
        public bool IsLoggedIn() {
            // Reports only this instance's local flag and makes no request, so a session ended on
            // the server is not seen here.
            return loggedIn;
        }

        #endregion

        #region Program

        // for 1.0.1.1
        /// <summary>
        /// CSV形式の文字列に記述された情報をもとに、上位の企画を更新します。
        /// </summary>
        /// <param name="csvData">[in] CSVデータ</param>
        /// <param name="fields">[in] フィールドの並び</param>
        /// <param name="skipHeaderRow">[in] ヘッダ行をスキップする場合 <code>true</code></param>
        public string UpdateProgramsByCsv(string csvData, string[] fields, bool skipHeaderRow) {

            // fields goes out as one comma-joined string, for example {"code","name"} becomes
            // "code,name". The whole CSV body is one csvData parameter, and the reply is returned
            // as CRLF text via GetCsvResultFromXml.
            XmlDocument response = CallPregare(UPLOAD_PROGRAM_CSV_URL,
                new RequestParam("fields", string.Join(",", fields)),
                new RequestParam("skipHeaderRow", skipHeaderRow),
                new RequestParam("csvData", csvData));

            return GetCsvResultFromXml(response);
        }

        #endregion

        #region Expense

        // for 1.0.1.1
        /// <summary>
        /// 実績諸費経費精算を新規作成し、作成した実績諸費経費精算のIDを返します。
        /// </summary>
        /// <param name="expenseClaim">[in] 実績諸費経費精算</param>
        /// <returns>実績諸費経費精算ID</returns>
        public int CreateExpenseClaim(ExpenseClaim expenseClaim) {
            // Only date, claimer name and remarks are sent. The argument's Id and UserId are
            // ignored, and the new id is taken from the reply.
            XmlDocument response = CallPregare(CREATE_EXPENSE_CLAIM_URL,
                new RequestParam("expenseClaimDate", expenseClaim.ExpenseClaimDate),
                new RequestParam("claimerName", expenseClaim.ClaimerName),
                new RequestParam("remarks", expenseClaim.Remarks));
            return GetExpenseClaimIdFromXml(response);
        }

        private int GetExpenseClaimIdFromXml(XmlDocument document) {
            XmlNodeList nl = document.GetElementsByTagName("ExpenseClaim");
            // Takes the id of the first ExpenseClaim element in the reply. A reply without one
            // fails on the null node, and a non-numeric id throws in ParseInt.
            return ParseInt(nl[0].Attributes["id"].Value);
        }

        // for 1.0.1.1
        /// <summary>
        /// 実績諸費経費精算を削除します。
        /// </summary>
        /// <param name="expenseClaimId">[in] 実績諸費経費精算ID</param>
        public void DeleteExpenseClaim(int expenseClaimId) {
            // The reply is not read; success means the call returned without an exception.
            CallPregare(DELETE_EXPENSE_CLAIM_URL,
                new RequestParam("id", expenseClaimId));
        }

        // for 1.0.1.1
        /// <summary>
        /// 指定された実績諸費経費精算IDの実績諸費経費精算情報を取得します。
        /// </summary>
        /// <param name="expenseClaimId">[in] 実績諸費経費精算ID</param>
        /// <returns>実績諸費経費精算情報</returns>
        public ExpenseClaim GetExpenseClaim(int expenseClaimId) {
            XmlDocument response = CallPregare(GET_EXPENSE_CLAIM_URL,
                new RequestParam("id", expenseClaimId));
            return GetExpenseClaimFromXml(response);
        }

        // for 1.0.1.1
        /// <summary>
        /// 指定された社員IDの実績諸費経費精算情報一覧を取得します。
        /// </summary>
        /// <param name="userId">[in] 社員ID</param>
        /// <returns>実績諸費経費精算情報列</returns>
        public ExpenseClaim[] GetExpenseClaimList(int userId) {
            XmlDocument response = CallPregare(GET_EXPENSE_CLAIM_LIST_URL,
                new RequestParam("userId", userId));
            return GetExpenseClaimListFromXml(response);
        }

        // for 1.0.1.1
        /// <summary>
        /// 指定された社員IDかつ期間内の実績諸費経費精算情報一覧を取得します。
        /// </summary>
        /// <param name="userId">[in] 社員ID</param>
        /// <param name="dateFrom">[in] 検索期間(開始日)</param>
        /// <param name="dateTo">[in] 検索期間(終了日)</param>
        /// <returns>実績諸費経費精算情報列</returns>
        public ExpenseClaim[] GetExpenseClaimList(int userId, DateTime dateFrom, DateTime dateTo) {
            // Both dates are always sent, default values included. Unlike GetManHourList, this
            // method has no Ticks check that drops an unset date.
            XmlDocument response = CallPregare(GET_EXPENSE_CLAIM_LIST_URL,
                new RequestParam("userId", userId),
                new RequestParam("dateFrom", dateFrom),
                new RequestParam("dateTo", dateTo));
            return GetExpenseClaimListFromXml(response);
        }

        private ExpenseClaim GetExpenseClaimFromXml(XmlDocument document) {
            XmlNodeList nl = document.GetElementsByTagName("ExpenseClaim");
            // Returns only the first ExpenseClaim element. If the reply has none, nl[0] is null
            // and reading its attributes throws.
            return GetExpenseClaimFromXmlNode(nl[0]);
        }

        private ExpenseClaim[] GetExpenseClaimListFromXml(XmlDocument document) {
            // GetElementsByTagName searches all descendants in document order. An empty reply
            // gives an empty array, not null.
            XmlNodeList nl = document.GetElementsByTagName("ExpenseClaim");
            var expenseClaimList = new List<ExpenseClaim>();
            foreach (XmlNode elem in nl) {
                expenseClaimList.Add(GetExpenseClaimFromXmlNode(elem));
            }
            return expenseClaimList.ToArray();
        }

        private ExpenseClaim GetExpenseClaimFromXmlNode(XmlNode elem) {
            var attributes = elem.Attributes;
            // ExpenseClaimDate goes through ParseDate, so an empty date becomes nullDateTime. id
            // and userId must be integers, and all five attributes must exist.
            return new ExpenseClaim {
                Id = ParseInt(attributes["id"].Value),
                ExpenseClaimDate = ParseDate(attributes["expenseClaimDate"].Value),
                UserId = ParseInt(attributes["userId"].Value),
                ClaimerName = attributes["claimerName"].Value,
                Remarks = attributes["remarks"].Value
            };
        }

        // for 1.0.1.1
        /// <summary>
        /// 指定された実績諸費経費精算情報で、対応する実績諸費経費精算情報を更新します。
        /// </summary>
        /// <param name="expenseClaim">[in] 実績諸費経費精算情報</param>
        public void UpdateExpenseClaim(ExpenseClaim expenseClaim) {
            // Unlike CreateExpenseClaim, the id is sent so the matching claim is addressed. UserId
            // is still not sent.
            CallPregare(UPDATE_EXPENSE_CLAIM_URL,
                new RequestParam("id", expenseClaim.Id),
                new RequestParam("expenseClaimDate", expenseClaim.ExpenseClaimDate),
                new RequestParam("claimerName", expenseClaim.ClaimerName),
                new RequestParam("remarks", expenseClaim.Remarks));
        }

        // for 1.0.1.1
        /// <summary>
        /// 指定された実績諸費経費精算IDの実績諸費経費情報一覧を取得します。
        /// </summary>
        /// <param name="expenceClaimId">[in] 実績諸費経費精算ID</param>
        /// <returns>実績諸費経費情報列</returns>
        public Expense[] GetExpenseList(int expenceClaimId) {
            // The parameter is named id here, but it carries the expense claim id, not an expense
            // id.
            XmlDocument response = CallPregare(GET_EXPENSE_LIST_URL,
                new RequestParam("id", expenceClaimId));
            return GetExpenseListFromXml(response);
        }

        private Expense[] GetExpenseListFromXml(XmlDocument document) {
            XmlNodeList nl = document.GetElementsByTagName("Expense");
            var expenseList = new List<Expense>();
            foreach (XmlNode elem in nl) {
                expenseList.Add(GetExpenseFromXmlNode(elem));
            }
            return expenseList.ToArray();
        }

        private Expense GetExpenseFromXmlNode(XmlNode elem) {
            var attributes = elem.Attributes;
            // Amount is the only field read through ParseLong, so a non-numeric amount becomes 0
            // instead of stopping the whole list. An empty expenseDate becomes nullDateTime, while
            // every int attribute must parse.
            return new Expense {
                Id = ParseInt(attributes["id"].Value),
                LineNumber = ParseInt(attributes["lineNumber"].Value),
                ProjectId = ParseInt(attributes["projectId"].Value),
                ProjectName = attributes["projectName"].Value,
                ProjectCode = attributes["projectCode"].Value,
                ExpenseDate = ParseDate(attributes["expenseDate"].Value),
                CostItemId = ParseInt(attributes["costItemId"].Value),
                CostItemName = attributes["costItemName"].Value,
                CostItemCode = attributes["costItemCode"].Value,
                Code = attributes["code"].Value,
                UserName = attributes["userName"].Value,
                Description = attributes["description"].Value,
                Amount = ParseLong(attributes["amount"].Value),
                Remarks = attributes["remarks"].Value,
                ReceiptNumber = attributes["receiptNumber"].Value
            };
        }

        // for 1.0.1.1
        /// <summary>
        /// 実績諸費経費精算IDで指定された実績諸費経費精算に紐付く実績諸費経費情報を、指定された実績諸費経費情報で更新します。<br/>
        /// なお、全て値を指定する必要があるので、取得APIで取得した全ての項目を指定してください
        /// </summary>
        /// <param name="expenceClaimId">[in] 実績諸費経費精算ID</param>
        /// <param name="expenses">[in] 実績諸費経費情報</param>
        public void UpdateExpenses(int expenceClaimId, Expense[] expenses) {
            // Builds id, size, then ten indexed fields per expense. For two expenses that is 2 +
            // 10×2 = 22 parameters: lineNumber[0] … receiptNumber[0], then lineNumber[1] …
            // receiptNumber[1]. size tells the server how many indexes to read.
            var requestParams = new List<RequestParam>();
            requestParams.Add(new RequestParam("id", expenceClaimId));
            requestParams.Add(new RequestParam("size", expenses.Length));
            // An empty array still sends size=0. A null array throws on expenses.Length before any
            // request is made.
            for (int i = 0; i < expenses.Length; i++) {
                var expense = expenses[i];
                var prefix = "[" + i + "]";
                // Each Expense's Id, ProjectName, ProjectCode, CostItemName and CostItemCode are
                // not sent; only the ten listed fields go out.
                requestParams.AddRange(new RequestParam[]
                {
                    new RequestParam("lineNumber" + prefix, expense.LineNumber),
                    new RequestParam("projectId" + prefix, expense.ProjectId),
                    new RequestParam("expenseDate" + prefix, expense.ExpenseDate),
                    new RequestParam("costItemId" + prefix, expense.CostItemId),
                    new RequestParam("code" + prefix, expense.Code),
                    new RequestParam("userName" + prefix, expense.UserName),
                    new RequestParam("description" + prefix, expense.Description),
                    new RequestParam("amount" + prefix, expense.Amount),
                    new RequestParam("remarks" + prefix, expense.Remarks),
                    new RequestParam("receiptNumber" + prefix, expense.ReceiptNumber)
                });
            }
            CallPregare(UPDATE_EXPENSES_URL, requestParams.ToArray());
        }

        // for 1.0.1.1
        /// <summary>
        /// 指定された実績諸費経費精算情報と実績諸費経費情報で、対応する実績諸費経費精算情報と実績諸費経費情報を更新し、更新した実績諸費経費精算情報のIDを返します。<br/>
        /// なお、全て値を指定する必要があるので、取得APIで取得した全ての項目を指定してください。
        /// </summary>
        /// <param name="expenceClaim">[in] 実績諸費経費精算情報</param>
        /// <param name="expenses">[in] 実績諸費経費情報</param>
        /// <returns>更新した実績諸費経費精算ID</returns>
        public int UpdateExpenseClaimAndExpenses(ExpenseClaim expenceClaim, Expense[] expenses, string inputMode) {
            // Sends six claim-level parameters, then the same ten indexed fields per expense as
            // UpdateExpenses. With three expenses that is 6 + 30 = 36 parameters, with size=3.
            List<RequestParam> requestParams = new List<RequestParam>();

            requestParams.AddRange(new RequestParam[]{
                new RequestParam("mode", inputMode),
                new RequestParam("id", expenceClaim.Id),
                new RequestParam("expenseClaimDate", expenceClaim.ExpenseClaimDate),
                new RequestParam("claimerName", expenceClaim.ClaimerName),
                new RequestParam("remarks", expenceClaim.Remarks),
                new RequestParam("size", expenses.Length)
            });

            for (int i = 0; i < expenses.Length; i++) {
                Expense expense = expenses[i];
                var prefix = "[" + i + "]";
                requestParams.AddRange(new RequestParam[]
                {
                    new RequestParam("lineNumber" + prefix, expense.LineNumber),
                    new RequestParam("projectId" + prefix, expense.ProjectId),
                    new RequestParam("expenseDate" + prefix, expense.ExpenseDate),
                    new RequestParam("costItemId" + prefix, expense.CostItemId),
                    new RequestParam("code" + prefix, expense.Code),
                    new RequestParam("userName" + prefix, expense.UserName),
                    new RequestParam("description" + prefix, expense.Description),
                    new RequestParam("amount" + prefix, expense.Amount),
                    new RequestParam("remarks" + prefix, expense.Remarks),
                    new RequestParam("receiptNumber" + prefix, expense.ReceiptNumber)
                });
            }
            // Returns the id of the first ExpenseClaim element in the reply rather than
            // expenceClaim.Id, so the caller gets whatever id the server reports.
            XmlDocument response = CallPregare(UPDATE_EXPENSE_CLAIM_AND_EXPENSES_URL, requestParams.ToArray());

            return GetExpenseClaimIdFromXml(response);
        }

        // for 1.0.1.1
        /// <summary>
        /// 実績諸費入力権限の有無を取得します。<br/>
        /// 実績諸費経費精算、実績諸費経費精算に紐づく実績諸費経費に対して更新系のAPIを呼ぶ場合は、
        /// このAPIの実行結果がtrueの場合のみ呼んでください。
        /// </summary>
        /// <returns>権限がある場合 <code>true</code>、権限がない場合 <code>false</code></returns>
        public bool HasExpenseEntryPermission() {
            // Only PregareInvalidPermissionException turns into false. Any other exception type
            // from the call reaches the caller.
            try {
                CallPregare(HAS_EXPENSE_ENTRY_PERMISSION_URL);
                return true;
            } catch (PregareInvalidPermissionException) {
                return false;
            }
        }

        #endregion

        #region Man Hour

        // for 1.0.1.1
        /// <summary>
        /// 指定された工数情報で、対応する工数情報を更新します。<br/>＊Pregare 1.10.23 以降はオプション機能「工数詳細入力」が有効な場合は、
        /// 業区／チームや時間区分ごとのデータを登録できます。工数登録が有効な場合は、時間区分を誤らないようにしてください。
        /// </summary>
        /// <param name="manHours">[in] 工数情報</param>
        public void UpdateManHours(ManHour[] manHours) {

            List<RequestParam> requestParams = new List<RequestParam>();

            // Sends size plus six indexed fields per entry. One entry gives size=1, projectId[0],
            // resourceId[0], workedDate[0], businessCategory[0], timeCategory[0] and
            // workedHours[0], seven parameters in all.
            requestParams.Add(new RequestParam("size", manHours.Length));

            for (int i = 0; i < manHours.Length; i++) {
                ManHour manHour = manHours[i];
                var prefix = "[" + i + "]";
                requestParams.Add(new RequestParam("projectId" + prefix, manHour.ProjectId));
                requestParams.Add(new RequestParam("resourceId" + prefix, manHour.ResourceId));
                requestParams.Add(new RequestParam("workedDate" + prefix, manHour.WorkedDate));
                // for 1.0.1.5
                requestParams.Add(new RequestParam("businessCategory" + prefix, manHour.BusinessCategory));
                // for 1.1.28.0
                requestParams.Add(new RequestParam("timeCategory" + prefix, manHour.TimeCategory));
                requestParams.Add(new RequestParam("workedHours" + prefix, manHour.WorkedHours));
            }

            CallPregare(UPDATE_MAN_HOURS_URL, requestParams.ToArray());
        }

        // for 1.0.1.1
        /// <summary>
        /// 工数項目入力権限の有無を取得します。<br/>
        /// 工数情報に対して更新系のAPIを呼ぶ場合は、このAPIの実行結果が<code>true</code>の場合のみ呼んでください。
        /// </summary>
        /// <returns></returns>
        public bool HasManHourEntryPermission() {
            // Same probe pattern as HasExpenseEntryPermission. Only
            // PregareInvalidPermissionException maps to false, and the reply body is ignored.
            try {
                CallPregare(HAS_MAN_HOUR_ENTRY_PERMISSION_URL);
                return true;
            } catch (PregareInvalidPermissionException) {
                return false;
            }
        }

        // for 1.0.1.1 (この部分のみ廃止予定)
        /// <summary>
        /// Pregareサーバから工数情報リストを取得します。
        /// </summary>
        /// <param name="conditionId">[in] 検索条件ID</param>
        /// <param name="dateFrom">[in] 工数集計対象期間の始日</param>
        /// <param name="dateTo">[in] 工数集計対象期間の終日</param>
        /// <returns>工数情報リスト</returns>
        public ManHour[] GetManHourList(int resourceId, int conditionId,
                              DateTime dateFrom, DateTime dateTo, int timeCategory) {
            var requestParams = new List<RequestParam>();
            // resourceId goes out under the name id.
            requestParams.Add(new RequestParam("id", resourceId));
            requestParams.Add(new RequestParam("conditionId", conditionId));
            // A date whose Ticks is 0 is left out, so default(DateTime), or a nullDateTime read
            // back by ParseDate, means no bound on that side.
            if (dateFrom.Ticks != 0) {
                requestParams.Add(new RequestParam("dateFrom", dateFrom));
            }
            if (dateTo.Ticks != 0) {
                requestParams.Add(new RequestParam("dateTo", dateTo));
            }
            // for 1.0.1.2
            if (timeCategory != ALL_TIME_CATEGORY) {
                requestParams.Add(new RequestParam("timeCategory", timeCategory));
            }

            XmlDocument response = CallPregare(GET_MAN_HOUR_LIST_URL, requestParams.ToArray());
            return GetManHourListFromXml(response);
        }

        private ManHour[] GetManHourListFromXml(XmlDocument document) {
            XmlNodeList nl = document.GetElementsByTagName("ManHour");
            var manHourList = new List<ManHour>();
            foreach (XmlNode elem in nl) {
                manHourList.Add(GetManHourFromXmlNode(elem));
            }
            return manHourList.ToArray();
        }

        /// <summary>
        /// TimeCategory and WorkedHours must be present and numeric. BusinessCategory is kept as
        /// the raw string, and an empty workedDate becomes nullDateTime.
        /// </summary>
        private ManHour GetManHourFromXmlNode(XmlNode elem) {
            var attributes = elem.Attributes;

            return new ManHour {
                ProjectId = ParseInt(attributes["projectId"].Value),
                ProjectCode = attributes["projectCode"].Value,
                ProjectName = attributes["projectName"].Value,

                ResourceId = ParseInt(attributes["resourceId"].Value),
                ResourceCode = attributes["resourceCode"].Value,
                ResourceName = attributes["resourceName"].Value,

                WorkedDate = ParseDate(attributes["workedDate"].Value),
                // business category name (from Pregare1.9.1)
                BusinessCategory = attributes["businessCategory"].Value,
                // for 1.0.1.2
                TimeCategory = ParseInt(attributes["timeCategory"].Value),
                // for 1.0.1.2
                WorkedHours = ParseDouble(attributes["workedHours"].Value),
            };
        }

        #endregion

        #region Project

        /// <summary>
        /// 指定した検索条件に一致する企画情報リストを取得します。
        /// </summary>
        /// <param name="attributeNames">[in] 取得対象とする属性名</param>
        /// <param name="conditionId">[in] 検索条件ID</param>
        /// <returns>企画情報リスト</returns>
        public Project[] GetProjectList(int conditionId, params string[] attributeNames) {

            // Each requested attribute name becomes its own attributeNames parameter, so ("a","b")
            // gives two parameters with the same key. With no names, only conditionId is sent.
            var requestParams = new List<RequestParam>() {
                new RequestParam("conditionId", conditionId)
            };

            requestParams.AddRange(
                attributeNames.Select(attributeName => new RequestParam("attributeNames", attributeName))
            );

            XmlDocument response = CallPregare(GET_PROJECT_LIST_URL, requestParams.ToArray());
            return GetProjectListFromXml(response);
        }

        /// <summary>
        /// 指定した企画コードに一致する企画情報リストを取得します。
        /// </summary>
        /// <param name="projectCode">[in] 企画コード</param>
        /// <param name="attributeNames">[in] 取得対象とする属性名</param>
        /// <returns>企画情報リスト</returns>
        public Project[] GetProjectListByCode(string projectCode, params string[] attributeNames) {

            // Same request shape as GetProjectList, filtered by projectCode. An explicit null
            // attributeNames array makes Select throw ArgumentNullException.
            var requestParams = new List<RequestParam>() {
                new RequestParam("projectCode", projectCode)
            };

            requestParams.AddRange(
                attributeNames.Select(attributeName => new RequestParam("attributeNames", attributeName))
            );

            XmlDocument response = CallPregare(GET_PROJECT_LIST_URL, requestParams.ToArray());
            return GetProjectListFromXml(response);
        }

        /// <summary>
        /// 工数入力の対象となる企画情報リストを取得します。<br/>
        /// 検索条件IDには工数用検索条件IDを指定します。
        /// </summary>
        /// <param name="conditionId">[in] 工数用検索条件ID</param>
        /// <returns>企画情報リスト</returns>
        public Project[] GetManHourProjectList(int conditionId) {
            // Sends no attributeNames, unlike the overload that takes them.
            XmlDocument response = CallPregare(GET_MAN_HOUR_PROJECT_LIST_URL,
                new RequestParam("conditionId", conditionId));
            return GetProjectListFromXml(response);
        }

        /// <summary>
        /// 指定した検索条件に一致する企画情報リストを取得します。
        /// </summary>
        /// <param name="conditionId">[in] 検索条件ID</param>
        /// <param name="attributeNames">[in] 取得対象とする属性名</param>
        /// <returns>企画情報リスト</returns>
        public Project[] GetManHourProjectList(int conditionId, string[] attributeNames) {

            var requestParams = new List<RequestParam>();
            requestParams.Add(new RequestParam("conditionId", conditionId));

            // Same expansion as the LINQ form in GetProjectList, written as a loop. This overload
            // does not take params, so callers must pass an array.
            foreach (var attributeName in attributeNames) {
                requestParams.Add(new RequestParam("attributeNames", attributeName));
            }

            XmlDocument response = CallPregare(GET_MAN_HOUR_PROJECT_LIST_URL, requestParams.ToArray());
            return GetProjectListFromXml(response);
        }

        // for 1.0.1.1
        /// <summary>
        /// CSV形式の文字列に記述された情報をもとに、企画を更新します。
        /// </summary>
        /// <param name="csvData">[in] CSVデータ</param>
        /// <param name="fields">[in] フィールドの並び</param>
        /// <param name="skipHeaderRow">[in] ヘッダ行をスキップする場合 <code>true</code></param>
        /// <param name="updateLockedProjects">[in] ロック済企画を更新する場合 <code>true</code></param>
        public string UpdateProjectsByCsv(string csvData, string[] fields, bool skipHeaderRow, bool updateLockedProjects) {

            // Same handling as UpdateProgramsByCsv, with updateLockedProjects added before
            // csvData.
            XmlDocument response = CallPregare(UPLOAD_PROJECT_CSV_URL,
                new RequestParam("fields", string.Join(",", fields)),
                new RequestParam("skipHeaderRow", skipHeaderRow),
                new RequestParam("updateLockedProjects", updateLockedProjects),
                new RequestParam("csvData", csvData));

            return GetCsvResultFromXml(response);
        }

        private Project[] GetProjectListFromXml(XmlDocument document) {

            // Reads every Project element in document order; an empty reply gives an empty array.
            XmlNodeList nl = document.GetElementsByTagName("Project");
            var projectList = new List<Project>();
            foreach (XmlNode elem in nl) {
                projectList.Add(GetProjectFromXmlNode(elem));
            }

            return projectList.ToArray();
        }

        private Project GetProjectFromXmlNode(XmlNode elem) {
            var project = new Project();

            var attributes = elem.Attributes;

            // id, code, name, fiscalYear, startYearMonth and endYearMonth must exist. lockedFlag
            // may be absent, which leaves LockedFlag at its default.
            project.Id = ParseInt(attributes["id"].Value);
            project.Code = attributes["code"].Value;
            project.Name = attributes["name"].Value;
            // An empty fiscalYear becomes null instead of going to ParseInt, which would throw on
            // the empty string.
            if (attributes["fiscalYear"].Value == "") {
                project.FiscalYear = null;
            } else {
                project.FiscalYear = ParseInt(attributes["fiscalYear"].Value);
            }
            project.StartYearMonth = attributes["startYearMonth"].Value;
            project.EndYearMonth = attributes["endYearMonth"].Value;
            // for 1.0.1.1
            if (attributes["lockedFlag"] != null) {
                // Here lockedFlag is parsed as an integer, whereas ProjectItem reads its
                // lockedFlag through ParseBool.
                project.LockedFlag = ParseInt(attributes["lockedFlag"].Value);
            }
            // The XPath is relative to this Project element, so only its own Attributes/Attribute
            // children are read. An element with none yields an empty dictionary.
            project.Attributes = GetAttributeList(elem.SelectNodes("Attributes/Attribute"));

            return project;
        }

        // for 1.0.1.1 (廃止予定)
        /// <summary>
        /// CSV形式のデータをもとに、一括で工数情報を入力します。廃止予定のAPIです。<br/>
        /// 最大件数が少ないため、全ての工数情報を入力できません。<br/>
        /// 代わりに<see cref="UploadManHourByCsv">UploadManHourByCsv</see>を使用してください。
        /// </summary>
        /// <param name="csv">[in] CSVデータ</param>
        /// <param name="dateFrom">[in] 期間の始日</param>
        /// <param name="dateTo">[in] 期間の終日</param>
        /// <param name="skipHeaderRow">[in] ヘッダ行をスキップするかどうか</param>
        /// <param name="updateLockedProjects">[in] ロックされている企画を更新するかどうか</param>
        /// <param name="updateClosedMonthsData">[in] クローズされた月のデータを更新するかどうか</param>
        /// <param name="totalize">[in] 集計用科目のみを対象とする場合はtrue、
        /// 内訳用科目のみを対象とする場合はfalseを指定します。</param>
        public string UploadManHoursByCsv(string csv, DateTime dateFrom, DateTime dateTo,
            bool skipHeaderRow, bool updateLockedProjects, bool updateClosedMonthsData, bool totalize) {

            // Sends the period and four flags, then the CSV body. The reply goes through
            // GetCsvResultFromXml like the other uploads.
            XmlDocument response = CallPregare(UPLOAD_MANHOUR_CSV_URL,
                new RequestParam("dateFrom", dateFrom),
                new RequestParam("dateTo", dateTo),
                new RequestParam("skipHeaderRow", skipHeaderRow),
                new RequestParam("updateLockedProjects", updateLockedProjects),
                new RequestParam("updateClosedMonthsData", updateClosedMonthsData),
                new RequestParam("totalize", totalize),
                new RequestParam("csvData", csv));

            return GetCsvResultFromXml(response);
        }

        #endregion

        #region Cost Item

        // for 1.0.1.1
        /// <summary>
        /// 原価科目情報リストを取得します。
        /// 引数 aggregation に<see cref="AGGREGATION_COST_ITEM">AGGREGATION_COST_ITEM</see>を指定した場合は
        /// 集計用原価科目のみ、<see cref="NOT_AGGREGATION_COST_ITEM">NOT_AGGREGATION_COST_ITEM</see>を
        /// 指定した場合は内訳用原価科目のみ、
        /// <see cref="BOTH_COST_ITEM">BOTH_COST_ITEM</see>を指定した場合は
        /// 集計用、内訳用ともに取得します。
        /// </summary>
        /// <param name="aggregation">[in] 集計用原価科目、内訳用原価科目、両方の原価科目のどれを含めるかを指定<br/>
        ///                      1:集計用原価科目を取得
        ///                      2:内訳用原価科目を取得
        ///                      3:両方の原価科目を取得</param>
        /// <returns>原価科目情報</returns>
        public CostItem[] GetCostItemList(int aggregation) {
            var requestParams = new List<RequestParam>();
            // AGGREGATION_COST_ITEM (1) is sent as 1, but NOT_AGGREGATION_COST_ITEM (2) is sent as
            // 0. The numbers on the wire therefore differ from the codes callers pass.
            if (aggregation == AGGREGATION_COST_ITEM) {
                requestParams.Add(new RequestParam("aggregation", 1));
            } else if (aggregation == NOT_AGGREGATION_COST_ITEM) {
                requestParams.Add(new RequestParam("aggregation", 0));
            } 
            // else パラメータ「aggregation」、未指定を全取得とする

            XmlDocument response = CallPregare(GET_COST_ITEM_LIST_URL, requestParams.ToArray());
            return GetCostItemListFromXml(response);
        }

        private CostItem[] GetCostItemListFromXml(XmlDocument document) {

            XmlNodeList nl = document.GetElementsByTagName("CostItem");
            var costItemList = new List<CostItem>();
            foreach (XmlNode elem in nl) {
                costItemList.Add(GetCostItemFromXmlNode(elem));
            }

            return costItemList.ToArray();
        }

        private CostItem GetCostItemFromXmlNode(XmlNode node) {
            var attributes = node.Attributes;
            // Aggregation is stored as the server's integer, with no translation back to the
            // client-side codes used by GetCostItemList.
            return new CostItem {
                Id = ParseInt(attributes["id"].Value),
                Code = attributes["code"].Value,
                Name = attributes["name"].Value,
                Aggregation = ParseInt(attributes["aggregation"].Value)
            };
        }
        #endregion

        #region Condition

        /// <summary>
        /// システムから定義された企画向け検索条件情報リストを取得します。
        /// </summary>
        /// <returns>検索条件情報リスト</returns>
        public Condition[] GetProjectConditionList() {
            // objectName selects the kind of condition; the two public methods differ only in this
            // value.
            XmlDocument response = CallPregare(GET_CONDITION_LIST_URL,
                new RequestParam("objectName", "project"));
            return GetConditionListFromXml(response);
        }

        /// <summary>
        /// システムから定義された資源向け検索条件情報リストを取得します。
        /// </summary>
        /// <returns>検索条件情報リスト</returns>
        public Condition[] GetResourceConditionList() {
            XmlDocument response = CallPregare(GET_CONDITION_LIST_URL,
                new RequestParam("objectName", "resource"));
            return GetConditionListFromXml(response);
        }

        private Condition[] GetConditionListFromXml(XmlDocument document) {
            XmlNodeList nl = document.GetElementsByTagName("Condition");
            var conditionList = new List<Condition>();
            foreach (XmlNode elem in nl) {
                conditionList.Add(GetConditionFromXmlNode(elem));
            }

            return conditionList.ToArray();
        }

        private Condition GetConditionFromXmlNode(XmlNode elem) {
            var attributes = elem.Attributes;
            // publicity is kept as the raw string, which can be compared with
            // PUBLIC_PUBLICITY_CONDITION or PRIVATE_PUBLICITY_CONDITION.
            return new Condition {
                Id = ParseInt(attributes["id"].Value),
                Name = attributes["name"].Value,
                publicity = attributes["publicity"].Value
            };
        }

        #endregion

        #region Resource

        // for 1.0.1.1
        /// <summary>
        /// 工数入力の対象となる資源情報リストを取得します。<br/>
        /// 検索条件IDには工数用検索条件IDを指定します。
        /// </summary>
        /// <param name="conditionId">[in] 工数用検索条件ID</param>
        /// <returns>資源情報リスト</returns>
        public Resource[] GetManHourResourceList(int conditionId) {

            // Only conditionId is sent; no attribute names can be asked for here.
            XmlDocument response = CallPregare(GET_MAN_HOUR_RESOURCE_LIST_URL,
                new RequestParam("conditionId", conditionId));

            return GetResourceListFromXml(response);
        }

        private Resource[] GetResourceListFromXml(XmlDocument document) {

            XmlNodeList nl = document.GetElementsByTagName("Resource");
            var resourceList = new List<Resource>();
            foreach (XmlNode elem in nl) {
                resourceList.Add(GetResourceFromXmlNode(elem));
            }

            return resourceList.ToArray();
        }

        private Resource GetResourceFromXmlNode(XmlNode elem) {
            var resource = new Resource();

            var attributes = elem.Attributes;

            // Only id, code and name are read; other attributes on the Resource element are
            // ignored.
            resource.Id = ParseInt(attributes["id"].Value);
            resource.Code = attributes["code"].Value;
            resource.Name = attributes["name"].Value;

            return resource;
        }

        #endregion

        #region Business Category

        /// <summary>
        /// 業区情報リストを取得します。
        /// </summary>
        /// <returns>業区情報</returns>
        public BusinessCategory[] GetBusinessCategoryList() {

            // No parameters are sent, but the login guard still applies.
            XmlDocument response = CallPregare(GET_BUSINESS_CATEGORY_LIST_URL);
            return GetBusinessCategoryListFromXml(response);
        }

        private BusinessCategory[] GetBusinessCategoryListFromXml(XmlDocument document) {

            XmlNodeList nl = document.GetElementsByTagName("BusinessCategory");
            var businessCategoryList = new List<BusinessCategory>();
            foreach (XmlNode elem in nl) {
                businessCategoryList.Add(GetBusinessCategoryFromXmlNode(elem));
            }

            return businessCategoryList.ToArray();
        }

        private BusinessCategory GetBusinessCategoryFromXmlNode(XmlNode node) {
            var attributes = node.Attributes;
            // order must be an integer, and both attributes must exist.
            return new BusinessCategory {
                Order = ParseInt(attributes["order"].Value),
                Name = attributes["name"].Value
            };
        }
        #endregion

        #region Settings

        /// <summary>
        /// システムの設定情報を取得します。
        /// </summary>
        /// <returns>システムの設定情報</returns>
        public Settings GetSystemSettings() {
            XmlDocument response = CallPregare(GET_SETTINGS_URL);
            return GetSystemSettingsFromXml(response);
        }

        private Settings GetSystemSettingsFromXml(XmlDocument document) {
            XmlNodeList nl = document.GetElementsByTagName("Settings");
            // Reads only the first Settings element; a reply without one fails on the null node.
            return GetSystemSettingsFromXmlNode(nl[0]);
        }

        private Settings GetSystemSettingsFromXmlNode(XmlNode elem) {
            var attributes = elem.Attributes;
            // Every attribute in this initializer is required. The three WorkHoursInput flags use
            // ParseBool, so a missing attribute throws but unexpected text reads as false.
            var settings = new Settings {
                FiscalMonthStart = ParseInt(attributes["fiscalMonthStart"].Value),
                FiscalYearStart = ParseInt(attributes["fiscalYearStart"].Value),
                FiscalWeekStart = ParseInt(attributes["fiscalWeekStart"].Value),
                DailyWorkHours = ParseDouble(attributes["dailyWorkHours"].Value),
                ClosedMonth = attributes["closedMonth"].Value,
                InterimSum = ParseInt(attributes["interimSum"].Value),
                // for 1.0.1.2
                ManHourPolicy = ParseInt(attributes["manHourPolicy"].Value),
                OvertimeWorkHoursInput = ParseBool(attributes["overtimeWorkHoursInput"].Value),
                NightlyWorkHoursInput = ParseBool(attributes["nightlyWorkHoursInput"].Value),
                HolidayWorkHoursInput = ParseBool(attributes["holidayWorkHoursInput"].Value)
            };

            // for 1.0.1.2
            if (attributes["closedFiscalMonth"] != null) {
                // closedFiscalMonth and inputClosedMonth are optional; when they are absent the
                // properties keep their defaults.
                settings.ClosedFiscalMonth = attributes["closedFiscalMonth"].Value;
            }
            // for 1.0.1.2
            if (attributes["inputClosedMonth"] != null) {
                settings.InputClosedMonth = attributes["inputClosedMonth"].Value;
            }


            return settings;
        }
        #endregion

        #region Upload

        /// <summary>
        /// CSV形式のデータをもとに、一括で企画情報の予実データを入力します。
        /// 企画番号、項目コード、年月、年度、予定/実績、金額のCSV項目の選択と並びを固定で処理します。
        /// <param name="csv">[in] CSVデータ</param>
        /// <param name="budgetType">[in] 予定予算、実行予算、両方のどれを対象にするかを指定</param>
        /// <param name="skipHeaderRow">[in] ヘッダ行をスキップするかどうか</param>
        /// <param name="updateLockedProjects">[in] ロックされている企画を更新するかどうか</param>
        /// <param name="totalize">[in] 集計用科目のみを対象とする場合はtrue、
        /// 内訳用科目のみを対象とする場合はfalseを指定します。</param>
        /// </summary>
        /// <returns>結果メッセージ</returns>
        public string UpdateBudgetsByCsv(string csv, BudgetType budgetType,
            bool skipHeaderRow, bool updateLockedProjects, bool totalize) {

            // Maps the enum to the server's word: EffectiveBudget to EFFECTIVE, EstimatedBudget to
            // ESTIMATED. Any other value, including one not named in the enum, becomes BOTH.
            var budgetTypeName = "BOTH";
            if (budgetType == BudgetType.EffectiveBudget) {
                budgetTypeName = "EFFECTIVE";
            } else if (budgetType == BudgetType.EstimatedBudget) {
                budgetTypeName = "ESTIMATED";
            } else {
                budgetTypeName = "BOTH";
            }

            XmlDocument response = CallPregare(UPLOAD_BUDGET_CSV_URL,
                new RequestParam("budgetType", budgetTypeName),
                new RequestParam("skipHeaderRow", skipHeaderRow),
                new RequestParam("updateLockedProjects", updateLockedProjects),
                new RequestParam("totalize", totalize),
                new RequestParam("csvData", csv));

            return GetCsvResultFromXml(response);
        }
        
        /// <summary>
        /// CSV形式のデータをもとに、一括で企画情報の予実データを入力します。
        /// 企画番号、項目コード、年月、年度、予定/実績、金額のCSV項目の選択と並びを固定で処理します。
        /// <param name="csv">[in] CSVデータ</param>
        /// <param name="revenueType">[in] 予定売上、実績売上、両方のどれを対象にするかを指定</param>
        /// <param name="skipHeaderRow">[in] ヘッダ行をスキップするかどうか</param>
        /// <param name="updateLockedProjects">[in] ロックされている企画を更新するかどうか</param>
        /// <param name="updateClosedMonthsData">[in] クローズされた月を更新するかどうか</param>
        /// <param name="totalize">[in] 集計用科目のみを対象とする場合はtrue、
        /// 内訳用科目のみを対象とする場合はfalseを指定します。</param>
        /// </summary>
        /// <returns>結果メッセージ</returns>
        public string UpdateRevenuesByCsv(string csv, RevenueType revenueType,
            bool skipHeaderRow, bool updateLockedProjects, bool updateClosedMonthsData, bool totalize) {

            // Same mapping pattern as budgets: PlannedRevenue to PLANNED, ActualRevenue to ACTUAL,
            // anything else to BOTH. Unlike the budget upload, this one also sends
            // updateClosedMonthsData.
            var revenueTypeName = "BOTH";
            if (revenueType == RevenueType.PlannedRevenue) {
                revenueTypeName = "PLANNED";
            } else if (revenueType == RevenueType.ActualRevenue) {
                revenueTypeName = "ACTUAL";
            } else {
                revenueTypeName = "BOTH";
            }

            XmlDocument response = CallPregare(UPLOAD_REVENUE_CSV_URL,
                new RequestParam("revenueType", revenueTypeName),
                new RequestParam("skipHeaderRow", skipHeaderRow),
                new RequestParam("updateLockedProjects", updateLockedProjects),
                new RequestParam("updateClosedMonthsData", updateClosedMonthsData),
                new RequestParam("totalize", totalize),
                new RequestParam("csvData", csv));

            return GetCsvResultFromXml(response);
        }

        /// <summary>
        /// CSV形式のデータをもとに、一括で企画情報の実績予算データを入力します。
        /// </summary>
        /// <param name="csv">CSVデータ</param>
        /// <param name="dateFrom">指定された期間にある実績日付列の情報を更新します。</param>
        /// <param name="dateTo">指定された期間にある実績日付列の情報を更新します。</param>
        /// <param name="skipHeaderRow">ヘッダ行をスキップするかどうか</param>
        /// <param name="updateLockedProjects">ロックされている企画を更新するかどうか</param>
        /// <param name="updateClosedMonthsData">クローズされた月のデータを更新するかどうか</param>
        /// <param name="deleteExisting"></param>
        /// <param name="totalize">「true」の場合、合計支出額を指定、
        /// 「false」の場合、諸費支出額を指定</param>
        /// <returns></returns>
        public string UploadExpensesByCsv(string csv, DateTime dateFrom, DateTime dateTo,
         bool skipHeaderRow, bool updateLockedProjects, bool updateClosedMonthsData, bool deleteExisting, bool totalize) {

             // Besides the flags shared with the other uploads, this one carries dateFrom, dateTo
             // and deleteExisting, all sent as given with no Ticks check.
             XmlDocument response = CallPregare(UPLOAD_EXPENSE_CSV_URL,
                 new RequestParam("dateFrom", dateFrom),
                 new RequestParam("dateTo", dateTo),
                 new RequestParam("skipHeaderRow", skipHeaderRow),
                 new RequestParam("updateLockedProjects", updateLockedProjects),
                 new RequestParam("updateClosedMonthsData", updateClosedMonthsData),
                 new RequestParam("deleteExisting", deleteExisting),
                 new RequestParam("totalize", totalize),
                 new RequestParam("csvData", csv));

             return GetCsvResultFromXml(response);
         }
        #endregion

        #region Schedule

        /// <summary>
        /// 作業予定をチェックアウトします。
        /// Pregareセッションあたり一つの作業予定のチェックアウトのみが可能です。
        /// </summary>
        /// <param name="projectId">[in] 企画ID</param>
        /// <param name="templateId">[in] 作業予定テンプレートID (指定されない場合は初期値が適用されます)</param>
        public void ScheduleCheckOut(int projectId, int? templateId) {
            // projectId is always sent; templateId is sent only when it has a value, so null
            // leaves the choice to the server.
            var requestParams = new List<RequestParam>() { 
                    new RequestParam("projectId", projectId)
                };

            if (templateId != null) {
                requestParams.Add(new RequestParam("templateId", templateId));
            }

            CallPregare(SCHEDULE_CHECKOUT_URL, requestParams.ToArray());
        }

        /// <summary>
        /// 作業予定ｘｌｓｘ内の入力済み予定をダウンロードします。
        /// </summary>
        /// <param name="projectId">[in] 企画ID</param>
        /// <param name="startDate">[in] 再開日 (指定されない場合は、フルダウンロードモードで実行されます)</param>
        /// <returns>データファイルパス</returns>
        public string ScheduleDownload(int projectId, DateTime? startDate) {
            var requestParams = new List<RequestParam>() { 
                    new RequestParam("projectId", projectId)
                };

            // With a start date, two more parameters go out, sd carrying the date as yyyy/MM/dd.
            // Without one, only projectId is sent.
            if (startDate != null) {
                requestParams.Add(new RequestParam("mb", "t"));
                requestParams.Add(new RequestParam("sd", ((DateTime)startDate).ToString("yyyy/MM/dd")));
            }

            var response = CallPregareRaw(SCHEDULE_DOWNLOAD_URL, requestParams.ToArray());
            // A file is expected only when the content type is exactly application/octet-stream.
            // The comparison is ordinal and case-sensitive, so a value with added parameters takes
            // the other branch.
            if (response.ContentType == "application/octet-stream") {
                using (var downloadStream = response.GetResponseStream()) {
                    // GetTempFileName already creates an empty file, which is why the stream opens
                    // with OpenOrCreate. Nothing here deletes the file on success, so cleanup
                    // falls to the caller.
                    var savePath = System.IO.Path.GetTempFileName();
                    try {
                        using (var saveStream = new System.IO.FileStream(savePath, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite))
                            downloadStream.CopyTo(saveStream);
                        return savePath;
                    } catch {
                        try { System.IO.File.Delete(savePath); } catch (Exception) { }
                        throw;
                    }
                }
            } else {
                // Any other content type is handed to httpClient.ParsePregareResponse. If that
                // call returns, the method returns null instead of a path.
                httpClient.ParsePregareResponse(response);
                return null;
            }
        }

        /// <summary>
        /// 作業予定テンプレートリストを取得します。
        /// </summary>
        /// <returns>作業予定テンプレートリスト</returns>
        public IList<ScheduleTemplate> GetScheduleTemplateList() {

            XmlDocument response = CallPregare(GET_SCHEDULE_TEMPLATE_LIST_URL);

            return GetScheduleTemplateListFromXml(response);
        }

        private IList<ScheduleTemplate> GetScheduleTemplateListFromXml(XmlDocument document) {

            // Collects every ScheduleTemplate element and returns the List itself as IList, so
            // callers can modify it; an empty reply gives an empty list.
            XmlNodeList nl = document.GetElementsByTagName("ScheduleTemplate");
            var scheduleTemplateList = new List<ScheduleTemplate>();
            foreach (XmlNode elem in nl) {
                scheduleTemplateList.Add(GetScheduleTemplateFromXml(elem));
            }

            return scheduleTemplateList;
        }

        private ScheduleTemplate GetScheduleTemplateFromXml(XmlNode elem) {

            var scheduleTemplate = new ScheduleTemplate();

            var attributes = elem.Attributes;

            // id must be an integer; name, version and remarks must all exist on the element.
            scheduleTemplate.Id = ParseInt(attributes["id"].Value);
            scheduleTemplate.Name = attributes["name"].Value;
            scheduleTemplate.Version = attributes["version"].Value;
            scheduleTemplate.Remarks = attributes["remarks"].Value;

            return scheduleTemplate;
        }
        #endregion

        #region Project Item

        /// <summary>
        /// WebIntelliにログインして企画項目情報を取得します。
        /// </summary>
        /// <param name="projectItemId">[in] 企画項目ID</param>
        /// <param name="attributeNames">[in] 取得対象とする属性名</param>
        /// <returns>企画項目情報</returns>
        public ProjectItem GetProjectItemById(int projectItemId, params string[] attributeNames) {

            var requestParams = new List<RequestParam>();
            requestParams.Add(new RequestParam("id", projectItemId));
            // Sends the item id, then one attributeNames parameter per requested name, as
            // GetProjectList does.
            requestParams.AddRange(attributeNames.Select(attributeName => new RequestParam("attributeNames", attributeName)));

            XmlDocument response = CallPregare(GET_PROJECT_ITEM_URL, requestParams.ToArray());

            // Only the first ProjectItem of the reply is returned. If there is none, indexing the
            // empty array throws IndexOutOfRangeException.
            return GetProjectItemListFromXml(response)[0];
        }

        /// <summary>
        /// WebIntelliにログインして企画項目情報一覧を取得します。
        /// </summary>
        /// <param name="projectId">[in] 企画ID</param>
        /// <param name="attributeNames">[in] 取得対象とする属性名</param>
        /// <returns>企画項目情報一覧</returns>
        public ProjectItem[] GetProjectItemList(int projectId, params string[] attributeNames) {

            // Same attributeNames expansion as GetProjectList, keyed by projectId. The full list
            // of ProjectItem elements is returned.
            var requestParams = new List<RequestParam>() { 
                    new RequestParam("projectId", projectId)
                };

            requestParams.AddRange(
                attributeNames.Select(attributeName => new RequestParam("attributeNames", attributeName))
            );

            XmlDocument response = CallPregare(GET_PROJECT_ITEM_LIST_URL, requestParams.ToArray());

            return GetProjectItemListFromXml(response);
        }

        /// <summary>
        /// WebIntelliにログインして企画項目情報を生成し、新規に生成された企画項目IDを返します。
        /// </summary>
        /// <param name="attributes">[in] 企画項目情報</param>
        /// <returns>企画項目ID</returns>
        public ProjectItem CreateProjectItem(int projectId, IDictionary<string, object> attributes) {

            var requestParams = new List<RequestParam>() { 
                    new RequestParam("projectId", projectId)
                };

            // Each dictionary entry becomes a parameter named by its key, with its value
            // unchanged, in the dictionary's enumeration order. A key that is also "projectId"
            // adds a second parameter with that name.
            requestParams.AddRange(
                attributes.Select(attribute => new RequestParam(attribute.Key, attribute.Value))
            );

            XmlDocument response = CallPregare(CREATE_PROJECT_ITEM_URL, requestParams.ToArray());

            // Returns the first ProjectItem element of the reply as a full object, not just its
            // id.
            return GetProjectItemListFromXml(response)[0];
        }

        /// <summary>
        /// WebIntelliにログインして企画項目情報を更新します。
        /// </summary>
        /// <param name="projectItemId">[in] 企画項目ID</param>
        /// <param name="attributes">[in] 企画項目情報</param>
        /// <param name="updateLockedProjectItem">[in] ロック済企画項目を更新する場合 <code>true</code></param>
        /// <returns>企画項目情報</returns>
        public ProjectItem UpdateProjectItem(int projectItemId, IDictionary<string, object> attributes, bool updateLockedProjectItem) {

            var requestParams = new List<RequestParam>() { 
                    new RequestParam("id", projectItemId)
                };

            // Entries are added after the id in enumeration order. A key "id" in the dictionary
            // would produce a second id parameter.
            requestParams.AddRange(
                attributes.Select(attribute => new RequestParam(attribute.Key, attribute.Value))
            );

            // The flag is sent only when true; false adds no parameter at all.
            if(updateLockedProjectItem)
                requestParams.Add(new RequestParam("updateLockedProjectItem", true));

            XmlDocument response = CallPregare(UPDATE_PROJECT_ITEM_URL, requestParams.ToArray());

            return GetProjectItemListFromXml(response)[0];
        }

        /// <summary>
        /// WebIntelliにログインして企画項目情報を削除します。
        /// </summary>
        /// <param name="projectItemId">[in] 企画項目ID</param>
        public void DeleteProjectItem(int projectItemId) {

            var requestParams = new List<RequestParam>() { 
                    new RequestParam("id", projectItemId)
                };

            // The reply is not read; success means the call returned without an exception.
            CallPregare(DELETE_PROJECT_ITEM_URL, requestParams.ToArray());
        }

        private ProjectItem[] GetProjectItemListFromXml(XmlDocument document) {
            // LINQ form of the scan the other readers do with loops; order follows the document,
            // and an empty reply gives an empty array.
            return document.GetElementsByTagName("ProjectItem").Cast<XmlNode>()
                        .Select(elem => GetProjectItemFromXmlNode(elem)).ToArray();
        }

        private ProjectItem GetProjectItemFromXmlNode(XmlNode elem) {

            var projectItem = new ProjectItem();
            var attributes = elem.Attributes;

            // A node without an attribute collection yields a ProjectItem with all default values
            // instead of failing.
            if (attributes != null) {
                projectItem.Id = ParseInt(attributes["id"].Value);
                projectItem.ProjectId = ParseInt(attributes["projectId"].Value);
                projectItem.Name = attributes["name"].Value;
                // An empty itemDate becomes nullDateTime. id and projectId must be integers, and
                // name and status must exist.
                projectItem.ItemDate = ParseDate(attributes["itemDate"].Value);
                projectItem.Status = attributes["status"].Value;
                
                if (attributes["lockedFlag"] != null) {
                    // lockedFlag is optional and read as a boolean, so "1" or "true" in any letter
                    // case mark the item as locked.
                    projectItem.LockedFlag = ParseBool(attributes["lockedFlag"].Value);
                }
                
                // Same relative XPath as for Project: only this item's own Attributes/Attribute
                // children are turned into the dictionary.
                projectItem.Attributes = GetAttributeList(elem.SelectNodes("Attributes/Attribute"));
            }

            return projectItem;
        }

        #endregion
        #endregion
    }
}
