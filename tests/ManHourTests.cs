/*
 * Drives a logged-in client against a server that lives for the whole test class, covering
 * man-hour queries and updates and the CSV uploads of man hours, projects, programs, budgets and
 * revenues. Each test calls the client, then checks the returned rows or the upload report, which
 * has one line per CSV line followed by a done/skipped summary. Because the server is shared, rows
 * written by one test stay visible to the others, so the unfiltered man-hour count is only checked
 * as a lower bound.
 */
using System;
using System.Linq;
using Xunit;

namespace ZalriTra.Pregare.Tests {

    /// <summary>
    /// Man hours, and the CSV uploads of man hours, projects, programs, budgets and revenues.
    /// </summary>
    public class ManHourTests : IClassFixture<ServerFixture> {

        /// <summary>
        /// Kept so a test can log in as a second seed user and compare permissions.
        /// </summary>
        private readonly ServerFixture fixture;
        private readonly IPregare pregare;

        public ManHourTests(ServerFixture fixture) {
            this.fixture = fixture;
            // xUnit builds a new instance for every test, so each test gets its own logged-in
            // client while the server behind it is shared.
            pregare = fixture.Login();
        }

        /// <summary>
        /// Every entry it builds is for resource 1, category Design and time category 0, so tests
        /// vary only project, date and hours and compare WorkedHours.
        /// </summary>
        private static ManHour Hours(int projectId, DateTime date, double hours) {
            return new ManHour { ProjectId = projectId, ResourceId = 1, WorkedDate = date, BusinessCategory = "Design", TimeCategory = 0, WorkedHours = hours };
        }

        [Fact]
        public void GetManHourListByResourceConditionPeriodAndTimeCategory() {
            // Zero conditions and default dates give the widest query. The count is a lower bound
            // because other tests in this class add rows.
            var all = pregare.GetManHourList(0, 0, default(DateTime), default(DateTime), pregare.ALL_TIME_CATEGORY);
            Assert.True(all.Length >= 5);
            var october = pregare.GetManHourList(1, 0, new DateTime(2026, 10, 1), new DateTime(2026, 10, 31), pregare.ALL_TIME_CATEGORY);
            // Assert.Equal compares the sequence, so the two rows must come back in this order.
            Assert.Equal(new[] { 7.5, 2 }, october.Select(m => m.WorkedHours));
            Assert.Equal("P001", october[0].ProjectCode);
            Assert.Equal("Taro Yamada", october[0].ResourceName);
            Assert.Equal("Development", october[0].BusinessCategory);
            Assert.Equal(new DateTime(2026, 10, 5), october[0].WorkedDate);

            // The same month filtered to overtime leaves exactly one row, and its TimeCategory
            // matches the filter.
            var overtime = pregare.GetManHourList(1, 0, new DateTime(2026, 10, 1), new DateTime(2026, 10, 31), pregare.OVERTIME_TIME_CATEGORY);
            Assert.Equal(pregare.OVERTIME_TIME_CATEGORY, Assert.Single(overtime).TimeCategory);
            // With a default start date and a project condition of 1, rows for P002 are expected
            // and rows for P003 are not.
            var fy2026 = pregare.GetManHourList(1, 1, default(DateTime), new DateTime(2026, 12, 31), pregare.NORMAL_TIME_CATEGORY);
            Assert.DoesNotContain(fy2026, m => m.ProjectCode == "P003");
            Assert.Contains(fy2026, m => m.ProjectCode == "P002");
        }

        [Fact]
        public void UpdateManHoursInsertsAndReplaces() {
            var day = new DateTime(2026, 12, 7);
            // The second call replaces project 1's entry for the same day instead of adding to it:
            // 3 becomes 5.5, while project 2's 4 is left as it was.
            pregare.UpdateManHours(new[] { Hours(1, day, 3), Hours(2, day, 4) });
            pregare.UpdateManHours(new[] { Hours(1, day, 5.5) });
            var list = pregare.GetManHourList(1, 0, day, day, pregare.ALL_TIME_CATEGORY);
            Assert.Equal(new[] { 5.5, 4 }, list.Select(m => m.WorkedHours));
        }

        [Fact]
        public void ManHourUpdatesThatTheRulesRefuse() {
            // The three refusals are a locked project, a date in the input-closed month, and a
            // project id that does not exist.
            Assert.Throws<PregareProjectLockedException>(() => pregare.UpdateManHours(new[] { Hours(3, new DateTime(2026, 12, 8), 1) }));
            Assert.Throws<PregareInputClosedMonthException>(() => pregare.UpdateManHours(new[] { Hours(1, new DateTime(2026, 9, 30), 1) }));
            Assert.Throws<PregareNoSuchProjectException>(() => pregare.UpdateManHours(new[] { Hours(99, new DateTime(2026, 12, 8), 1) }));
            // No row exists for that day afterwards, so none of the refused calls wrote anything
            // before throwing.
            Assert.Empty(pregare.GetManHourList(1, 0, new DateTime(2026, 12, 8), new DateTime(2026, 12, 8), pregare.ALL_TIME_CATEGORY));
        }

        [Fact]
        public void HasManHourEntryPermission() {
            Assert.True(pregare.HasManHourEntryPermission());
            // This seed user lacks entry permission.
            var other = fixture.Login("suzuki");
            Assert.False(other.HasManHourEntryPermission());
            // Even an empty array is refused, so the permission check comes before any entry is
            // examined.
            Assert.Throws<PregareInvalidPermissionException>(() => other.UpdateManHours(new ManHour[0]));
        }

        [Fact]
        public void UploadManHoursByCsvShowsInTheList() {
            var from = new DateTime(2026, 11, 1);
            var to = new DateTime(2026, 11, 30);
            // The four lines are a full row with category and time category, a row with only four
            // fields, an unknown resource, and a date after the period.
            var csv = "P001,R003,2026/11/10,6.5,Testing,1\nP001,R003,2026/11/11,2\nP001,R009,2026/11/12,1\nP001,R003,2026/12/01,1\n";
            var result = pregare.UploadManHoursByCsv(csv, from, to, false, false, false, false);
            // Each report line gives the CSV line number, the project code and the outcome,
            // separated by CRLF, followed by a done/skipped tally.
            Assert.Equal("1,P001,6.5 hours\r\n2,P001,2 hours\r\n3,P001,skipped: no such resource\r\n"
                + "4,P001,skipped: outside the upload period\r\n2 done, 2 skipped\r\n", result);
            // With the last flag true the hours are added rather than replaced: 6.5 already stored
            // plus 2.5 uploaded gives the reported 9.
            Assert.Contains("1,P001,9 hours", pregare.UploadManHoursByCsv("P001,R003,2026/11/10,2.5,Testing,1", from, to, false, false, false, true));

            var list = pregare.GetManHourList(3, 0, from, to, pregare.ALL_TIME_CATEGORY);
            Assert.Equal(new[] { 9, 2.0 }, list.Select(m => m.WorkedHours));
            Assert.Equal("Testing", list[0].BusinessCategory);
            Assert.Equal(1, list[0].TimeCategory);
            // The four-field line leaves the category empty rather than null.
            Assert.Equal("", list[1].BusinessCategory);
        }

        [Fact]
        public void UpdateProjectsByCsvUpdatesCreatesAndSkipsLocked() {
            // The first line is a header, which the third argument true skips, so the report
            // numbers data rows from 2.
            var csv = "code,name,rank,startYearMonth\nP002,Mobile app 2,5,2026/08\nP010,Data platform,1,2026/10\nP003,Legacy,1,2025/04\n";
            var fields = new[] { "code", "name", "rank", "startYearMonth" };
            // With the last flag false, the locked P003 is reported as skipped and keeps its name.
            var result = pregare.UpdateProjectsByCsv(csv, fields, true, false);
            Assert.Equal("2,P002,updated\r\n3,P010,created\r\n4,P003,skipped: project is locked\r\n2 done, 1 skipped\r\n", result);

            var project = Assert.Single(pregare.GetProjectListByCode("P002", "rank"));
            Assert.Equal("Mobile app 2", project.Name);
            Assert.Equal("2026/08", project.StartYearMonth);
            Assert.Equal(5, project.Attributes["rank"]);
            Assert.Equal("Data platform", Assert.Single(pregare.GetProjectListByCode("P010")).Name);
            Assert.Equal("Legacy migration", Assert.Single(pregare.GetProjectListByCode("P003")).Name);

            // Rerunning with the last flag true writes the locked project too, so its name becomes
            // Legacy.
            pregare.UpdateProjectsByCsv(csv, fields, true, true);
            Assert.Equal("Legacy", Assert.Single(pregare.GetProjectListByCode("P003")).Name);
        }

        [Fact]
        public void UpdateProgramsByCsv() {
            var result = pregare.UpdateProgramsByCsv("G001,Banking 2\nG002,Retail\n", new[] { "code", "name" }, false);
            Assert.Equal("1,G001,updated\r\n2,G002,created\r\n2 done, 0 skipped\r\n", result);
            // The new program code is not found by the project lookup.
            Assert.Empty(pregare.GetProjectListByCode("G002"));
        }

        [Fact]
        public void ProjectCsvErrorsNameTheFieldOrLine() {
            // A field name the server does not know fails the whole call, and Details names it.
            var e = Assert.Throws<PregareInvalidCsvDataException>(() => pregare.UpdateProjectsByCsv("P001,x", new[] { "code", "colour" }, false, false));
            Assert.Contains("colour", e.Details);
            e = Assert.Throws<PregareInvalidCsvDataException>(() => pregare.UpdateProjectsByCsv("P001,2026\nP002,twenty", new[] { "code", "fiscalYear" }, false, false));
            Assert.Contains("line 2", e.Details);
            Assert.Equal(2026, pregare.GetProjectListByCode("P001")[0].FiscalYear);
        }

        [Fact]
        public void UpdateBudgetsByCsvForEachBudgetType() {
            // The four lines are a breakdown item, the aggregation item C100, a month outside the
            // project period, and a closed month.
            var csv = "P001,C110,2026/10,50000\nP001,C100,2026/10,90000\nP002,C120,2027/01,100\nP001,C120,2026/08,100\n";
            Assert.Equal("1,P001,ESTIMATED=50000\r\n2,P001,skipped: not a breakdown cost item\r\n"
                + "3,P002,skipped: outside the project period\r\n4,P001,skipped: closed month\r\n1 done, 3 skipped\r\n",
                pregare.UpdateBudgetsByCsv(csv, BudgetType.EstimatedBudget, false, false, false));
            // The budget type only chooses the column: the same line now writes EFFECTIVE.
            Assert.Contains("1,P001,EFFECTIVE=50000\r\n", pregare.UpdateBudgetsByCsv(csv, BudgetType.EffectiveBudget, false, false, false));
            Assert.Contains("2,P001,ESTIMATED=90000 EFFECTIVE=90000\r\n", pregare.UpdateBudgetsByCsv(csv, BudgetType.BothBudget, false, false, true));
            Assert.Contains("skipped: project is locked", pregare.UpdateBudgetsByCsv("P003,C110,2026/10,1", BudgetType.BothBudget, false, false, false));
            // The fourth argument true lets a budget be written to the locked project.
            Assert.Contains("1,P003,ESTIMATED=1 EFFECTIVE=1", pregare.UpdateBudgetsByCsv("P003,C110,2026/10,1", BudgetType.BothBudget, false, true, false));
        }

        [Fact]
        public void UpdateRevenuesByCsvForEachRevenueType() {
            var csv = "P001,2026/11,1000";
            Assert.Contains("1,P001,PLANNED=1000\r\n", pregare.UpdateRevenuesByCsv(csv, RevenueType.PlannedRevenue, false, false, false, false));
            // The last flag adds: 1000 stored plus 1000 uploaded gives 2000, while the actual
            // column, still empty, ends at 1000 on the next call.
            Assert.Contains("1,P001,PLANNED=2000\r\n", pregare.UpdateRevenuesByCsv(csv, RevenueType.PlannedRevenue, false, false, false, true));
            Assert.Contains("1,P001,ACTUAL=1000\r\n", pregare.UpdateRevenuesByCsv(csv, RevenueType.ActualRevenue, false, false, false, true));
            // Both types, adding: planned 2000 + 1000 = 3000 and actual 1000 + 1000 = 2000. The
            // next call, without adding, sets both to 1000.
            Assert.Contains("1,P001,PLANNED=3000 ACTUAL=2000\r\n", pregare.UpdateRevenuesByCsv(csv, RevenueType.BothRevenue, false, false, false, true));
            Assert.Contains("1,P001,PLANNED=1000 ACTUAL=1000\r\n", pregare.UpdateRevenuesByCsv(csv, RevenueType.BothRevenue, false, false, false, false));
            Assert.Contains("skipped: closed month", pregare.UpdateRevenuesByCsv("P001,2026/07,5", RevenueType.ActualRevenue, false, false, false, false));
            // The fifth argument true lets an actual revenue land in a closed month.
            Assert.Contains("1,P001,ACTUAL=5", pregare.UpdateRevenuesByCsv("P001,2026/07,5", RevenueType.ActualRevenue, false, false, true, false));
        }
    }
}
