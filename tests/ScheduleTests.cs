/*
 * Checks schedule checkout and download, and project item reads, creates, updates and deletes,
 * through a client logged in against a server shared by the class. A download returns the path of
 * a file. The file's first line is the template name and version, and each later line is phase,
 * start, end and resource code; every test reads the file and then deletes it. Checkout must come
 * first, and a checkout held by another user blocks both checkout and download.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace ZalriTra.Pregare.Tests {

    /// <summary>
    /// Schedule checkout and download, and project items.
    /// </summary>
    public class ScheduleTests : IClassFixture<ServerFixture> {

        private readonly ServerFixture fixture;
        private readonly IPregare pregare;

        public ScheduleTests(ServerFixture fixture) {
            this.fixture = fixture;
            pregare = fixture.Login();
        }

        /// <summary>
        /// The finally block deletes the file even when reading it throws, so no download is left
        /// on disk.
        /// </summary>
        private static string[] ReadAndDelete(string path) {
            try {
                return File.ReadAllLines(path);
            } finally {
                File.Delete(path);
            }
        }

        [Fact]
        public void CheckOutAndDownloadInFullAndFromAStartDate() {
            // With no template id the default template is used.
            pregare.ScheduleCheckOut(1);
            Assert.Equal(new[] {
                "Standard,1.0",
                "Requirements,2026/04/01,2026/06/30,R001",
                "Design,2026/07/01,2026/09/30,R001",
                "Build,2026/10/01,2027/01/31,R002"
            }, ReadAndDelete(pregare.ScheduleDownload(1)));

            // Checking out again with template 2 changes the header. Downloading from a start date
            // drops the phase that ended before it, but keeps a phase that ends on that date.
            pregare.ScheduleCheckOut(1, 2);
            Assert.Equal(new[] { "Iterative,2.1", "Design,2026/07/01,2026/09/30,R001", "Build,2026/10/01,2027/01/31,R002" },
                ReadAndDelete(pregare.ScheduleDownload(1, new DateTime(2026, 9, 30))));
        }

        [Fact]
        public void ScheduleErrorAnswers() {
            Assert.Throws<PregareNoSuchProjectException>(() => pregare.ScheduleCheckOut(99));
            Assert.Throws<PregareNoSuchTemplateException>(() => pregare.ScheduleCheckOut(1, 9));
            // Project 2 has no schedule to check out.
            Assert.Throws<PregareNoLatestScheduleException>(() => pregare.ScheduleCheckOut(2));
            Assert.Throws<PregareNotCheckedOutException>(() => pregare.ScheduleDownload(3));

            // Another user takes the checkout first, so this user's checkout fails and their
            // download is refused.
            fixture.Login("suzuki").ScheduleCheckOut(3);
            Assert.Throws<PregareAlreadyCheckedOutException>(() => pregare.ScheduleCheckOut(3));
            Assert.Throws<PregareNotCheckedOutException>(() => pregare.ScheduleDownload(3));
        }

        [Fact]
        public void GetProjectItemByIdAndList() {
            var item = pregare.GetProjectItemById(2, "dueDate", "severity");
            Assert.Equal("Specification review", item.Name);
            Assert.Equal(new DateTime(2026, 5, 20), item.ItemDate);
            Assert.False(item.LockedFlag);
            Assert.Equal(2, item.Attributes["severity"]);
            Assert.Equal(new DateTime(2026, 6, 1), item.Attributes["dueDate"]);
            // Attributes that were not requested are absent, not null.
            Assert.False(item.Attributes.ContainsKey("owner"));

            var items = pregare.GetProjectItemList(1, "owner");
            // Only the first two items are compared.
            Assert.Equal(new[] { 1, 2 }, items.Take(2).Select(i => i.Id));
            Assert.True(items[0].LockedFlag);
            Assert.Equal("Yamada", items[0].Attributes["owner"]);
            // A project with no items returns an empty array rather than throwing.
            Assert.Empty(pregare.GetProjectItemList(4));
        }

        [Fact]
        public void CreateUpdateAndDeleteProjectItem() {
            // Date values sent as yyyy/MM/dd strings come back as DateTime, and numbers and
            // booleans keep their types.
            var created = pregare.CreateProjectItem(4, new Dictionary<string, object> {
                { "name", "Prototype" }, { "itemDate", "2026/12/01" }, { "severity", 3 }, { "dueDate", "2027/01/15" }, { "confirmed", true }
            });
            Assert.Equal(4, created.ProjectId);
            Assert.Equal(new DateTime(2026, 12, 1), created.ItemDate);
            Assert.Equal(3, created.Attributes["severity"]);
            Assert.Equal(new DateTime(2027, 1, 15), created.Attributes["dueDate"]);
            Assert.Equal(true, created.Attributes["confirmed"]);

            var updated = pregare.UpdateProjectItem(created.Id, new Dictionary<string, object> { { "status", "Done" }, { "cost", 12.5 } });
            Assert.Equal("Done", updated.Status);
            // An update changes only the keys it sends, so the name is kept.
            Assert.Equal("Prototype", updated.Name);
            Assert.Equal(12.5, updated.Attributes["cost"]);
            Assert.Equal("Done", pregare.GetProjectItemById(created.Id).Status);

            pregare.DeleteProjectItem(created.Id);
            Assert.Throws<PregareNoSuchRecordException>(() => pregare.GetProjectItemById(created.Id));
        }

        [Fact]
        public void LockedProjectItemNeedsTheFlag() {
            var change = new Dictionary<string, object> { { "status", "Reopened" } };
            Assert.Throws<PregareProjectItemLockedException>(() => pregare.UpdateProjectItem(1, change));
            Assert.Throws<PregareProjectItemLockedException>(() => pregare.DeleteProjectItem(1));
            // The third argument true overrides the item lock that made both previous calls throw.
            Assert.Equal("Reopened", pregare.UpdateProjectItem(1, change, true).Status);
        }

        [Fact]
        public void ProjectItemErrorAnswers() {
            Assert.Throws<PregareNoSuchProjectException>(() => pregare.GetProjectItemList(99));
            Assert.Throws<PregareNoSuchProjectException>(() => pregare.CreateProjectItem(99, new Dictionary<string, object> { { "name", "x" } }));
            Assert.Throws<PregareMissingRequiredFieldException>(() => pregare.CreateProjectItem(1, new Dictionary<string, object> { { "status", "Open" } }));
            var e = Assert.Throws<PregareInvalidFieldValueException>(() => pregare.CreateProjectItem(1, new Dictionary<string, object> { { "name", "x" }, { "severity", "high" } }));
            // A value of the wrong type raises a field-value error, and the field name is in
            // Message.
            Assert.Contains("severity", e.Message);
            Assert.Throws<PregareInvalidFieldValueException>(() => pregare.UpdateProjectItem(2, new Dictionary<string, object> { { "itemDate", "20 May" } }));
            var p = Assert.Throws<PregareInvalidParameterException>(() => pregare.UpdateProjectItem(2, new Dictionary<string, object> { { "colour", "red" } }));
            // An unknown field raises a parameter error instead, with its name in Details.
            Assert.Contains("colour", p.Details);
            // Project 1 still has two items, so none of the failed calls created one.
            Assert.Equal(2, pregare.GetProjectItemList(1).Length);
        }
    }
}
