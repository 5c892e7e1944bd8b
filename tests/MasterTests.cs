/*
 * Reads settings, master lists and projects through a client logged in against a fresh server for
 * this class, and checks them against the seeded data. None of these tests write, so their exact
 * counts and orders hold whatever order the tests run in.
 */
using System.Linq;
using Xunit;

namespace ZalriTra.Pregare.Tests {

    /// <summary>
    /// Settings, master lists and projects.
    /// </summary>
    public class MasterTests : IClassFixture<ServerFixture> {

        private readonly IPregare pregare;

        public MasterTests(ServerFixture fixture) {
            pregare = fixture.Login();
        }

        [Fact]
        public void GetSystemSettings() {
            var settings = pregare.GetSystemSettings();
            // The closed month and the input-closed month one month later are what man-hour and
            // budget uploads compare dates against.
            Assert.Equal(4, settings.FiscalMonthStart);
            Assert.Equal(7.5, settings.DailyWorkHours);
            Assert.Equal("2026/08", settings.ClosedMonth);
            Assert.Equal("2026/09", settings.InputClosedMonth);
            Assert.True(settings.OvertimeWorkHoursInput);
            Assert.False(settings.NightlyWorkHoursInput);
        }

        [Fact]
        public void GetCostItemListByAggregation() {
            // The aggregation filter splits the four cost items two and two, and BOTH_COST_ITEM
            // returns all of them.
            Assert.Equal(new[] { "C100", "C200" }, pregare.GetCostItemList(pregare.AGGREGATION_COST_ITEM).Select(c => c.Code));
            Assert.Equal(new[] { "C110", "C120" }, pregare.GetCostItemList(pregare.NOT_AGGREGATION_COST_ITEM).Select(c => c.Code));
            Assert.Equal(4, pregare.GetCostItemList(pregare.BOTH_COST_ITEM).Length);
        }

        [Fact]
        public void ConditionListsHoldPublicAndOwnPrivateConditions() {
            var projectConditions = pregare.GetProjectConditionList();
            // Only ids 1 and 2 are listed, and the second one is the user's own private condition.
            Assert.Equal(new[] { 1, 2 }, projectConditions.Select(c => c.Id));
            Assert.Equal(pregare.PRIVATE_PUBLICITY_CONDITION, projectConditions[1].publicity);
            Assert.Equal(new[] { "Development members" }, pregare.GetResourceConditionList().Select(c => c.Name));
        }

        [Fact]
        public void GetBusinessCategoryListInOrder() {
            Assert.Equal(new[] { "Design", "Development", "Testing" }, pregare.GetBusinessCategoryList().Select(c => c.Name));
        }

        [Fact]
        public void GetManHourResourceListByCondition() {
            // Condition 0 returns all three resources, and condition 4 narrows them to two.
            Assert.Equal(3, pregare.GetManHourResourceList(0).Length);
            Assert.Equal(new[] { "R001", "R003" }, pregare.GetManHourResourceList(4).Select(r => r.Code));
        }

        [Fact]
        public void GetScheduleTemplateList() {
            var templates = pregare.GetScheduleTemplateList();
            Assert.Equal(new[] { "Standard", "Iterative" }, templates.Select(t => t.Name));
            Assert.Equal("2.1", templates[1].Version);
        }

        [Fact]
        public void GetProjectListByConditionWithAttributes() {
            // Only the attribute names passed in come back as keys. Date attributes are typed as
            // DateTime and are null when unset.
            var projects = pregare.GetProjectList(1, "customer", "kickoff");
            Assert.Equal(new[] { "P001", "P002" }, projects.Select(p => p.Code));
            Assert.Equal("Hokuto Bank", projects[0].Attributes["customer"]);
            Assert.Equal(new System.DateTime(2026, 4, 1), projects[0].Attributes["kickoff"]);
            Assert.Null(projects[1].Attributes["kickoff"]);
            Assert.False(projects[0].Attributes.ContainsKey("rank"));

            Assert.Equal(new[] { "P001", "P003" }, pregare.GetProjectList(2).Select(p => p.Code));
            var all = pregare.GetProjectList(0, "customer");
            Assert.Equal(4, all.Length);
            Assert.Equal("P004", all[3].Code);
            // An unset text attribute comes back as an empty string, not null.
            Assert.Equal("", all[3].Attributes["customer"]);
        }

        [Fact]
        public void ConditionOfAnotherUserIsNoRecord() {
            // A condition the user may not see throws instead of returning an empty list.
            Assert.Throws<PregareNoSuchRecordException>(() => pregare.GetProjectList(3));
        }

        [Fact]
        public void GetProjectListByCode() {
            var project = Assert.Single(pregare.GetProjectListByCode("P003", "rank"));
            Assert.Equal(2025, project.FiscalYear);
            Assert.Equal(1, project.LockedFlag);
            Assert.Equal(3, project.Attributes["rank"]);
            // FiscalYear is nullable and is null for P004.
            Assert.Null(Assert.Single(pregare.GetProjectListByCode("P004")).FiscalYear);
        }

        [Fact]
        public void GetManHourProjectListHoldsTheUsersProjects() {
            Assert.Equal(new[] { "P001", "P002", "P003" }, pregare.GetManHourProjectList(0).Select(p => p.Code));
            // The attribute names go in as an array here, where other calls pass them as separate
            // arguments.
            var projects = pregare.GetManHourProjectList(1, new[] { "rank" });
            Assert.Equal(new[] { "P001", "P002" }, projects.Select(p => p.Code));
            Assert.Equal(2, projects[1].Attributes["rank"]);
        }
    }
}
