using System;
using System.Collections.Generic;
using System.Net;

namespace ZalriTra.Pregare
{
    /// <summary>
    /// PREGAREと連携するライブラリ.
    /// </summary>
    [CLSCompliant(true)]
    public interface IPregare
    {
        #region connection settings

        /// <summary>
        /// プロキシを取得または設定します。
        /// </summary>
        /// <value>
        /// プロキシを指定します。</value>
        WebProxy Proxy { get; set; }

        /// <summary>
        /// 証明書リジェクト時の許容方針を取得または設定します。
        /// デフォルトは安全性が確保できない場合として取り扱います。
        /// </summary>
        /// <value>証明書をリジェクトする基準を指定します。</value>
        ICertificatePolicy CertificatePolicy { get; set; }

        /// <summary>
        /// 認証情報を取得または設定します。
        /// </summary>
        /// <value>
        /// 認証情報を指定します。
        /// PREGAREサーバのログインで基本認証を使用する場合に入力してください。</value>
        NetworkCredential Credential { get; set; }

        /// <summary>
        /// タイムアウト値をミリ秒単位で取得または設定します。
        /// </summary>
        /// <value>タイムアウト値をミリ秒単位で指定します。</value>
        Int32 Timeout { get; set; }

        #endregion

        #region constant
        /// <summary>
        /// Aggregation cost item.
        /// </summary>
        int AGGREGATION_COST_ITEM { get; }

        /// <summary>
        /// Not aggregation cost item.
        /// </summary>
        int NOT_AGGREGATION_COST_ITEM { get; }

        /// <summary>
        /// Aggregation / not aggregation cost items.
        /// </summary>
        int BOTH_COST_ITEM { get; }

        /// <summary>
        /// Public condition.
        /// </summary>
        string PUBLIC_PUBLICITY_CONDITION { get; }

        /// <summary>
        /// Private condition.
        /// </summary>
        string PRIVATE_PUBLICITY_CONDITION { get; }

        /// <summary>
        /// Normal working.
        /// </summary>
        int NORMAL_TIME_CATEGORY { get; }

        /// <summary>
        /// Over time working.
        /// </summary>
        int OVERTIME_TIME_CATEGORY { get; }

        /// <summary>
        /// Night working.
        /// </summary>
        int NIGHTLY_TIME_CATEGORY { get; }

        /// <summary>
        /// Holiday working.
        /// </summary>
        int HOLIDAY_TIME_CATEGORY { get; }

        /// <summary>
        /// All type working.
        /// </summary>
        int ALL_TIME_CATEGORY { get; }

        /// <summary>
        /// Time category man hour.
        /// </summary>
        int TIME_CATEGORY_MAN_HOUR { get; }

        /// <summary>
        /// Business category man hour.
        /// </summary>
        int BUSINESS_CATEGORY_MAN_HOUR { get; }

        /// <summary>
        /// New mode
        /// </summary>
        string NEW_MODE { get; }

        /// <summary>
        /// Update mode
        /// </summary>
        string UPDATE_MODE { get; }

        #endregion
        #region session control

        /// <summary>
        /// authenticate with user name and password and start a session with the server.
        /// </summary>
        /// <param name="username">user name</param>
        /// <param name="password">password</param>
        /// <param name="url">URL of PREGARE server</param>
        /// <param name="proxyUrl">URL of proxy</param>
        /// <returns>instance of LoginUser</returns>
        LoginUser Login(string username, string password, string url,
            string proxyUrl = null);

        /// <summary>
        /// terminates a session.
        /// </summary>
        void Logout();

        /// <summary>
        /// confirms session connection.
        /// </summary>
        /// <returns>true if connected,
        /// false if disconnected</returns>
        Boolean IsLoggedIn();

        #endregion

        ///  <summary>
        ///  Introduce CSV and perform a batch update of the program.
        ///  </summary>
        ///  
        ///  <param name="csv">CSV to introduce</param>
        ///  <param name="fields">Introduce the name of the field to use</param>
        ///  <param name="skipHeaderRow">False will treat the first row as the header row</param>
        /// <returns>information on the Update</returns>
        string UpdateProgramsByCsv(string csv,
                string[] fields, bool skipHeaderRow);

        #region expenses

        #region Expense claim
        /// <summary>
        /// Create Expense claim 
        /// </summary>
        /// <param name="expenseClaim">expense claim</param>
        /// <returns> Id of new expense claim</returns>
        int CreateExpenseClaim(ExpenseClaim expenseClaim);

        /// <summary>
        /// Delete Expense claim 
        /// </summary>
        /// <param name="expenseClaimId">expense claim id</param>
        void DeleteExpenseClaim(int expenseClaimId);

        /// <summary>
        /// Get Expense claim
        /// </summary>
        /// <param name="expenseClaimId">expense claim id</param>
        /// <returns>expense claim info</returns>
        ExpenseClaim GetExpenseClaim(int expenseClaimId);

        /// <summary>
        /// Get Expense claims
        /// </summary>
        /// <param name="userId">user id</param>          
        /// <returns>expense claim list</returns>
        ExpenseClaim[] GetExpenseClaimList(int userId);

        /// <summary>
        /// Get Expense claims during the specific period
        /// </summary>
        /// <param name="userId">user id</param>          
        ///  <param name="dateFrom">from date</param>
        ///  <param name="dateTo">to date</param>
        /// <returns>expense claim list</returns>
        ExpenseClaim[] GetExpenseClaimList(int userId, DateTime dateFrom, DateTime dateTo);

        /// <summary>
        /// Update Expense claim 
        /// </summary>
        /// <param name="expenseClaim">expense claim</param>
        void UpdateExpenseClaim(ExpenseClaim expenseClaim);
        #endregion
        #region Expense
        /// <summary>
        /// Get Expenses 
        /// </summary>
        /// <param name="expenceClaimId">expence claim id</param>
        /// <returns>Expense</returns>
        Expense[] GetExpenseList(int expenceClaimId);

        /// <summary>
        ///  Update Expenses
        /// </summary>
        /// <param name="expenceClaimId"> expence claim id</param>
        /// <param name="expenses"> expense</param>
        void UpdateExpenses(int expenceClaimId, Expense[] expenses);

        /// <summary>
        ///  Create Expense claim and Update Expenses
        /// </summary>
        /// <param name="expenceClaim">expence claim</param>
        /// <param name="expenses"> expense</param>        
        /// <param name="inputMode">inputMode</param> 

        /// <returns>Id of new expense claim</returns>
        int UpdateExpenseClaimAndExpenses(ExpenseClaim expenceClaim, Expense[] expenses, string inputMode);

        #endregion

        #endregion
        #region Expense upload

        /// <summary>
        /// Determines whether the user has the permission of accessing Expense operation screen.
        /// </summary>
        /// <returns>true : has permission of accessing Expense operation screen.
        /// false : hasn't permission of accessing Expense operation screen.</returns>
        bool HasExpenseEntryPermission();

        /// <summary>
        /// Imports a CSV file to register expenses.
        /// </summary>
        /// <param name="csv">the content of the CSV file</param>
        /// <param name="dateFrom">starting date of the target period</param>
        /// <param name="dateTo">finishing date of the target period</param>
        /// <param name="skipHeaderRow">whether or not skip the first line</param>
        /// <param name="updateLockedProjects"> if a project is locked, update its records or not</param>
        /// <param name="updateClosedMonthsData">if a year and month is within the closed month, update its 
        ///         records or not.</param>
        /// <param name="deleteExisting">if a record exists within the update target period, delete it or not.</param>
        /// <param name="totalize">if a month is after the total day, update its records or not.</param>
        /// <returns>update information</returns>
        String UploadExpensesByCsv(String csv, DateTime dateFrom, DateTime dateTo, bool skipHeaderRow,
        bool updateLockedProjects, bool updateClosedMonthsData, bool deleteExisting, bool totalize);

        #endregion
        #region project

        /// <summary>
        /// acquires all list of the project.
        /// </summary>
        /// <param name="conditionId">project condition id. unspecified if you specify 0. equal to the specified 
        /// ID if the normal value</param>
        /// <param name="attributeNames"> the names of custom field attributes that are to be 
        ///                acquired, or omitted to acquire no custom field attributes.</param>
        /// <returns>project list in the form of an array</returns>
        Project[] GetProjectList(Int32 conditionId, params string[] attributeNames);

        /// <summary>
        /// acquires project by product code.
        /// </summary>
        /// <param name="projectCode">project code</param>
        /// <param name="attributeNames"> the names of custom field attributes that are to be 
        /// acquired, or omitted to acquire no custom field attributes.</param>
        /// <returns>project list in array</returns>
        Project[] GetProjectListByCode(string projectCode, params string[] attributeNames);

        /// <summary>
        /// acquires all a list of the project managed by man-hours including those of lower level nodes.
        /// </summary>
        /// <param name="conditionId">project condition ID. you are not specified if the specified value is 0. 
        /// equal to the specified ID of a normal value</param>
        /// <returns>project list in array</returns>
        Project[] GetManHourProjectList(Int32 conditionId);

        /// <summary>
        /// acquires all a list of the project managed by man-hours including those of lower level nodes.
        /// </summary>
        /// <param name="conditionId">project condition ID. you are not specified if the specified value is 0. 
        /// equal to the specified ID of a normal value.</param>
        /// <param name="attributeNames"> the names of custom field attributes that are to be 
        /// acquired, or omitted to acquire no custom field attributes.</param>
        /// <returns>project list in array.</returns>
        Project[] GetManHourProjectList(Int32 conditionId, string[] attributeNames);

        /// <summary>
        /// imports a project and then performs collective update.
        /// </summary>
        /// <param name="csv">CSV to be imported</param>
        /// <param name="fields">names of imported fields</param>
        /// <param name="skipHeaderRow">whether or not skip the first line</param>
        /// <param name="updateLockedProjects">whether or not lock the imported projects</param>
        ///  <returns>update information</returns>
        String UpdateProjectsByCsv(string csv,
                String[] fields, bool skipHeaderRow, bool updateLockedProjects);

        #endregion

        #region cost items

        /// <summary>
        ///  acquires the list of cost items.
        /// </summary>
        /// <param name="aggregation">aggregation attributes (AGGREGATION_COST_ITEM, NOT_AGGREGATION_COST_ITEM 
        /// or BOTH_COST_ITEM)</param>
        /// <returns>cost item list in array</returns>
        CostItem[] GetCostItemList(Int32 aggregation);

        #endregion

        #region conditions

        /// <summary>
        /// acquires project condition list.
        /// </summary>
        /// <returns>project condition list in array</returns>
        Condition[] GetProjectConditionList();

        /// <summary>
        /// acquires resource condition list.
        /// </summary>
        /// <returns>Resource condition list in array</returns>
        Condition[] GetResourceConditionList();

        #endregion

        #region man-hours

        /// <summary>
        /// acquires the list of Man-hours.
        /// </summary>
        /// <param name="resourceId">resource ID. unspecified if the specified value is 0. equal to the specified
        /// ID if the normal value</param>
        /// <param name="conditionId">condition ID. unspecified if the specified value is 0. equal to the specified
        /// ID if the normal value</param>
        /// <param name="fromDate">from</param>
        /// <param name="toDate">to</param>
        /// <param name="timeCategory">time category</param>
        /// <returns>Man-hour list in array</returns>
        ManHour[] GetManHourList(Int32 resourceId, Int32 conditionId,
                DateTime fromDate, DateTime toDate, Int32 timeCategory);

        /// <summary>
        /// Update Man-hours.
        /// </summary>
        /// <param name="manHours">array of Man-hours to be updated</param>
        void UpdateManHours(ManHour[] manHours);

        /// <summary>
        /// Determines whether the user has the permission of accessing Man-hours operation screen.
        /// </summary>
        /// <returns>true : has permission of accessing Man-hours operation screen.
        /// false : hasn't permission of accessing Man-hours operation screen.</returns>
        bool HasManHourEntryPermission();

        /// <summary>
        /// Imports a CSV file to register man hours.
        /// </summary>
        /// <param name="csv">the content of the CSV file</param>
        /// <param name="dateFrom">starting date of the target period</param>
        /// <param name="dateTo">finishing date of the target period</param>
        /// <param name="skipHeaderRow">whether or not skip the first line</param>
        /// <param name="updateLockedProjects">if a project is locked, update its records or not.</param>
        /// <param name="updateClosedMonthsData">if a year and month is within the closed month, 
        ///                              update its records or not.</param>
        /// <param name="totalize">whether or not total</param>
        /// <returns>update information</returns>
        String UploadManHoursByCsv(String csv, DateTime dateFrom, DateTime dateTo, bool skipHeaderRow,
        bool updateLockedProjects, bool updateClosedMonthsData, bool totalize);


        #endregion

        #region resources

        /// <summary>
        /// acquires a list of applicable resources for Man hours.
        /// </summary>
        /// <param name="conditionId">resource condition ID. unspecified if the specified value is 0. 
        /// equal to the specified ID if the normal value.</param>
        /// <returns>Resource list in array</returns>
        Resource[] GetManHourResourceList(Int32 conditionId);

        #endregion

        #region man-hour settings

        /// <summary>
        /// acquires the list of business categories.
        /// </summary>
        /// <returns>business categories list in array</returns>
        BusinessCategory[] GetBusinessCategoryList();

        #endregion

        #region overall settings

        /// <summary>
        /// get system settings.
        /// </summary>
        /// <returns>system settings</returns>
        Settings GetSystemSettings();

        #endregion

        #region budgets

        /// <summary>
        /// imports a CSV file to register budget, then performs batch update.
        /// </summary>
        /// <param name="csv">CSV content to be imported</param>
        /// <param name="budgetType">type of budget</param>
        /// <param name="skipHeaderRow">whether or not skip the first line</param>
        /// <param name="updateLockedProjects">lock the imported project or not</param>
        /// <param name="totalize">whether or not total</param>
        /// <returns>update information</returns>
        String UpdateBudgetsByCsv(String csv,
        BudgetType budgetType, bool skipHeaderRow, bool updateLockedProjects, bool totalize);

        #endregion

        #region revenues

        /// <summary>
        /// imports a CSV file to register revenue, then performs batch update.
        /// </summary>
        /// <param name="csv">csv stream to be imported</param>
        /// <param name="revenueType">type of revenue information to update</param>
        /// <param name="skipHeaderRow">whether or not skip the first line</param>
        /// <param name="updateLockedProjects">lock the imported project or not</param>
        /// <param name="totalize">whether or not total</param>
        /// <param name="updateClosedMonthsData">if a year and month is within the closed month,
        ///                                     update its records or not</param>
        /// <returns>update information</returns>
        String UpdateRevenuesByCsv(String csv,
        RevenueType revenueType, bool skipHeaderRow, bool updateLockedProjects, bool updateClosedMonthsData, bool totalize);

        #endregion

        #region schedules

        /// <summary>
        /// checkouts schedule from PREGARE server.
        /// </summary>
        ///<remarks>
        ///<para>
        /// after performing check-out, checkout information is the user who operated this library becomes the specified project.
        /// </para>
        /// <para>
        /// if successful check-out, can update the schedule. when attempting to update without checking out or checked out by another user,
        /// will result in an error.
        /// </para>
        /// <para>
        /// after the update is complete, to import the updated file to check it in.
        /// </para>
        /// </remarks>
        ///<param name="projectId">project ID.</param>
        ///<param name="templateId">ID of the schedule template. If omitted, the default is 1</param>
        void ScheduleCheckOut(Int32 projectId, Int32? templateId = default(Int32?));

        /// <summary>
        /// downloads a schedule from PREGARE server.
        /// </summary>
        /// <remarks>
        /// <para>this method can cause a error if the user who executes it</para>
        /// </remarks>
        ///<param name="projectId">project ID.</param>
        ///<param name="startDate">start date of the acquisition period (if omitted, no restriction)</param>
        ///<returns>downloaded CSV content</returns>
        String ScheduleDownload(Int32 projectId, DateTime? startDate = default(DateTime?));

        /// <summary>
        /// acquires the list of schedule templates.
        /// </summary>
        /// <returns>schedules list in array</returns>
        IList<ScheduleTemplate> GetScheduleTemplateList();

        #endregion

        #region project issue

        /// <summary>
        /// acquires project item by its id.
        /// </summary>
        /// <param name="projectItemId">project item ID</param>
        /// <param name="attributeNames">the names of custom field attributes that are to be 
        /// acquired, or omitted to acquire no custom field attributes.</param>
        /// <returns>specified project item</returns>
        ProjectItem GetProjectItemById(int projectItemId, params string[] attributeNames);

        /// <summary>
        /// acquires a list of project item of specified project.
        /// </summary>
        /// <param name="projectId">project id to acquire the project item</param>
        /// <param name="attributeNames">the names of custom field attributes that are to be 
        /// acquired, or omitted to acquire no custom field attributes.</param>
        /// <returns>project item list</returns>
        ProjectItem[] GetProjectItemList(int projectId, params string[] attributeNames);

        /// <summary>
        /// creates a project issue of the specified project.
        /// </summary>
        /// <param name="projectId">Project ID to create the project item</param>
        /// <param name="attributes">map of the project item</param>
        /// <returns>created project item</returns>
        ProjectItem CreateProjectItem(int projectId, IDictionary<string, object> attributes);

        /// <summary>
        /// updates the specified project item.
        /// </summary>
        /// <param name="projectItemId">project item ID to update</param>
        /// <param name="attributes">project item map to update</param>
        /// <param name="updateLockedProjectItem"> to update the locked project item or not.</param>
        /// <returns>The updated project item</returns>
        ProjectItem UpdateProjectItem(int projectItemId, IDictionary<string, object> attributes, Boolean updateLockedProjectItem = false);

        /// <summary>
        /// deletes the specified project item.
        /// </summary>
        /// <param name="projectItemId">project item ID to delete</param>
        void DeleteProjectItem(int projectItemId);
        
        #endregion
    }
}
