/*
 * Tests of expense claims, their expense lines and the expense CSV upload, all run through one
 * shared server fixture and a client logged in once per test class instance. The tests share
 * server state, so each either works on a claim it creates or checks afterwards that the seeded
 * claim 1 still has its single expense line. The upload tests trace rows through the server's skip
 * rules (upload period, project lock, closed month, cost item kind) and its result text of one
 * line per row plus a count.
 */
using System;
using System.Linq;
using Xunit;

namespace ZalriTra.Pregare.Tests {

    /// <summary>
    /// Expense claims, expenses and the expense CSV upload.
    /// </summary>
    public class ExpenseTests : IClassFixture<ServerFixture> {

        private readonly ServerFixture fixture;
        private readonly IPregare pregare;

        public ExpenseTests(ServerFixture fixture) {
            this.fixture = fixture;
            pregare = fixture.Login();
        }

        /// <summary>
        /// Builds an expense line with a fixed date and a description holding a comma; the receipt
        /// number follows the line number, so a test can tell which line survived a replacement.
        /// </summary>
        private static Expense Line(int lineNumber, int projectId, int costItemId, long amount) {
            return new Expense {
                LineNumber = lineNumber, ProjectId = projectId, CostItemId = costItemId, Amount = amount,
                ExpenseDate = new DateTime(2026, 11, 20), Code = "R001", UserName = "Taro Yamada",
                Description = "Taxi, airport", Remarks = "", ReceiptNumber = "T-" + lineNumber
            };
        }

        [Fact]
        public void CreateGetUpdateAndDeleteExpenseClaim() {
            var id = pregare.CreateExpenseClaim(new ExpenseClaim {
                ExpenseClaimDate = new DateTime(2026, 11, 30), ClaimerName = "Taro Yamada", Remarks = "November"
            });
            var claim = pregare.GetExpenseClaim(id);
            Assert.Equal(1, claim.UserId);
            Assert.Equal(new DateTime(2026, 11, 30), claim.ExpenseClaimDate);
            Assert.Equal("November", claim.Remarks);

            claim.Remarks = "November & December";
            pregare.UpdateExpenseClaim(claim);
            Assert.Equal("November & December", pregare.GetExpenseClaim(id).Remarks);

            pregare.DeleteExpenseClaim(id);
            Assert.Throws<PregareNoSuchRecordException>(() => pregare.GetExpenseClaim(id));
        }

        [Fact]
        public void GetExpenseClaimListByUserAndPeriod() {
            var id = pregare.CreateExpenseClaim(new ExpenseClaim { ExpenseClaimDate = new DateTime(2026, 12, 1), ClaimerName = "", Remarks = "" });
            Assert.Contains(id, pregare.GetExpenseClaimList(1).Select(c => c.Id));
            Assert.Contains(1, pregare.GetExpenseClaimList(1).Select(c => c.Id));
            // Only the seeded claim 1 falls in October; the claim created here on 1 December is
            // outside that period.
            Assert.Equal(new[] { 1 }, pregare.GetExpenseClaimList(1, new DateTime(2026, 10, 1), new DateTime(2026, 10, 31)).Select(c => c.Id));
            // User 2 has no claims.
            Assert.Empty(pregare.GetExpenseClaimList(2));
        }

        [Fact]
        public void GetExpenseListLooksUpProjectAndCostItem() {
            var expense = Assert.Single(pregare.GetExpenseList(1));
            Assert.Equal("P001", expense.ProjectCode);
            Assert.Equal("Core system renewal", expense.ProjectName);
            Assert.Equal("C110", expense.CostItemCode);
            Assert.Equal("Travel", expense.CostItemName);
            Assert.Equal(14000, expense.Amount);
            Assert.Equal(new DateTime(2026, 10, 12), expense.ExpenseDate);
        }

        [Fact]
        public void UpdateExpensesReplacesTheLines() {
            var id = pregare.CreateExpenseClaim(new ExpenseClaim { ExpenseClaimDate = new DateTime(2026, 11, 30), ClaimerName = "", Remarks = "" });
            pregare.UpdateExpenses(id, new[] { Line(1, 1, 2, 3000), Line(2, 2, 3, 5000) });
            // The second call passes one line, so the two lines from the first call must be
            // replaced rather than added to.
            pregare.UpdateExpenses(id, new[] { Line(1, 2, 2, 4200) });
            var expense = Assert.Single(pregare.GetExpenseList(id));
            Assert.Equal("P002", expense.ProjectCode);
            Assert.Equal(4200, expense.Amount);
            Assert.Equal("Taxi, airport", expense.Description);
            Assert.Equal("T-1", expense.ReceiptNumber);
        }

        [Fact]
        public void UpdateExpenseClaimAndExpensesInNewAndUpdateMode() {
            var id = pregare.UpdateExpenseClaimAndExpenses(
                new ExpenseClaim { ExpenseClaimDate = new DateTime(2026, 11, 25), ClaimerName = "Taro Yamada", Remarks = "new" },
                new[] { Line(1, 1, 2, 1000), Line(2, 1, 3, 2000) }, pregare.NEW_MODE);
            Assert.Equal("new", pregare.GetExpenseClaim(id).Remarks);
            Assert.Equal(new long[] { 1000, 2000 }, pregare.GetExpenseList(id).Select(e => e.Amount));

            var claim = pregare.GetExpenseClaim(id);
            claim.Remarks = "changed";
            Assert.Equal(id, pregare.UpdateExpenseClaimAndExpenses(claim, new[] { Line(1, 1, 2, 1500) }, pregare.UPDATE_MODE));
            Assert.Equal("changed", pregare.GetExpenseClaim(id).Remarks);
            Assert.Equal(1500, Assert.Single(pregare.GetExpenseList(id)).Amount);
        }

        [Fact]
        public void ExpenseErrorAnswers() {
            var claim = new ExpenseClaim { Id = 999, ExpenseClaimDate = new DateTime(2026, 11, 1), ClaimerName = "", Remarks = "" };
            Assert.Throws<PregareNoSuchRecordException>(() => pregare.GetExpenseClaim(999));
            Assert.Throws<PregareNoSuchRecordException>(() => pregare.UpdateExpenseClaimAndExpenses(claim, new Expense[0], pregare.UPDATE_MODE));
            // "COPY" is neither NEW_MODE nor UPDATE_MODE, so the mode itself is rejected as an
            // invalid field value.
            Assert.Throws<PregareInvalidFieldValueException>(() => pregare.UpdateExpenseClaimAndExpenses(claim, new Expense[0], "COPY"));
            // Project 99 and cost item 99 do not exist; the two are reported by different
            // exception types.
            Assert.Throws<PregareNoSuchProjectException>(() => pregare.UpdateExpenses(1, new[] { Line(1, 99, 2, 100) }));
            Assert.Throws<PregareNoSuchRecordException>(() => pregare.UpdateExpenses(1, new[] { Line(1, 1, 99, 100) }));
            // The failed updates must leave claim 1's single line in place.
            Assert.Single(pregare.GetExpenseList(1));
        }

        [Fact]
        public void HasExpenseEntryPermissionAndUpdatesWithoutIt() {
            Assert.True(pregare.HasExpenseEntryPermission());
            // The user "suzuki" lacks expense entry permission, so both the create and the update
            // below are refused.
            var other = fixture.Login("suzuki");
            Assert.False(other.HasExpenseEntryPermission());
            Assert.Throws<PregareInvalidPermissionException>(() => other.CreateExpenseClaim(
                new ExpenseClaim { ExpenseClaimDate = new DateTime(2026, 11, 1), ClaimerName = "", Remarks = "" }));
            Assert.Throws<PregareInvalidPermissionException>(() => other.UpdateExpenses(1, new Expense[0]));
            Assert.Single(pregare.GetExpenseList(1));
        }

        [Fact]
        public void UploadExpensesByCsvWithItsPeriodAndFlags() {
            var from = new DateTime(2026, 10, 1);
            var to = new DateTime(2026, 10, 31);
            var csv = "project,costItem,date,amount,description\n"
                + "P001,C110,2026/10/03,1200,\"Bus, Tokyo\"\n"
                + "P003,C110,2026/10/04,800,locked project\n"
                + "P001,C100,2026/10/05,500,aggregation item\n"
                + "P001,C110,2026/11/05,700,outside the period\n";
            var result = pregare.UploadExpensesByCsv(csv, from, to, true, false, false, false, false);
            Assert.Equal("2,P001,added 1200\r\n3,P003,skipped: project is locked\r\n"
                + "4,P001,skipped: not a breakdown cost item\r\n5,P001,skipped: outside the upload period\r\n"
                + "1 done, 3 skipped\r\n", result);

            // deleteExisting first removes the one expense that the previous call added in
            // October. With totalize on, only aggregation items are taken: both C110 rows are
            // skipped, and C100 is added. P003 now passes the lock check and is skipped for its
            // cost item instead.
            result = pregare.UploadExpensesByCsv(csv, from, to, true, true, false, true, true);
            Assert.StartsWith("deleted 1 uploaded expenses of the period\r\n2,P001,skipped: not an aggregation cost item\r\n"
                + "3,P003,skipped: not an aggregation cost item\r\n4,P001,added 500\r\n", result);

            var closed = pregare.UploadExpensesByCsv("P001,C110,2026/08/10,300,closed", new DateTime(2026, 8, 1), to, false, false, false, false, false);
            Assert.Contains("1,P001,skipped: closed month", closed);
            closed = pregare.UploadExpensesByCsv("P001,C110,2026/08/10,300,closed", new DateTime(2026, 8, 1), to, false, false, true, false, false);
            Assert.Contains("1,P001,added 300", closed);
        }

        [Fact]
        public void MalformedExpenseCsvThrowsWithTheLine() {
            var e = Assert.Throws<PregareInvalidCsvDataException>(() => pregare.UploadExpensesByCsv(
                "P001,C110,2026/10/03,1200,ok\nP001,C110,2026/10/04,lots,bad amount\n",
                new DateTime(2026, 10, 1), new DateTime(2026, 10, 31), false, false, false, false, false));
            Assert.Contains("line 2", e.Details);
            e = Assert.Throws<PregareInvalidCsvDataException>(() => pregare.UploadExpensesByCsv(
                "P001,C110,2026/10/03\n", new DateTime(2026, 10, 1), new DateTime(2026, 10, 31), false, false, false, false, false));
            Assert.Contains("line 1", e.Details);
        }
    }
}
