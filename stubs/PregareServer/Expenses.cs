// Stand-in for the PREGARE server, not the real server: expense claims, their expense lines and
// man hours.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace PregareServer {

    public partial class StandInServer {

        #region expense claims

        private object CreateExpenseClaim(Call call) {
            Permit(call, "expenseEntry");
            var claim = NewClaim(call);
            SetClaim(call, claim);
            Table("ExpenseClaims").Add(claim);
            return new XElement("ExpenseClaim", claim.Attribute("id"));
        }

        private object GetExpenseClaim(Call call) {
            return Claim(call);
        }

        private object SearchExpenseClaims(Call call) {
            var userId = call.Int("userId").ToString();
            var from = call.OptionalDate("dateFrom");
            var to = call.OptionalDate("dateTo");
            return Table("ExpenseClaims").Elements().Where(c => (string)c.Attribute("userId") == userId
                && Within((string)c.Attribute("expenseClaimDate"), from, to));
        }

        private object UpdateExpenseClaim(Call call) {
            Permit(call, "expenseEntry");
            SetClaim(call, Claim(call));
            return null;
        }

        private object DeleteExpenseClaim(Call call) {
            Permit(call, "expenseEntry");
            var claim = Claim(call);
            LinesOf(claim).Remove();
            claim.Remove();
            return null;
        }

        private object SearchExpenses(Call call) {
            return LinesOf(Claim(call)).OrderBy(e => (int)e.Attribute("lineNumber")).Select(e => {
                var line = Strip(e, "claimId");
                SetCodeAndName(line, "project", Record("Projects", (int)e.Attribute("projectId")));
                SetCodeAndName(line, "costItem", Record("CostItems", (int)e.Attribute("costItemId")));
                return line;
            });
        }

        private object UpdateExpenses(Call call) {
            Permit(call, "expenseEntry");
            var claim = Claim(call);
            SetLines(claim, Lines(call));
            return null;
        }

        /// <summary>
        /// Mode NEW creates a claim with its lines, UPDATE changes the claim "id" and replaces its
        /// lines; any other mode is reason 27.
        /// </summary>
        private object UpdateExpenseClaimAndExpenses(Call call) {
            Permit(call, "expenseEntry");
            var mode = call.Text("mode");
            XElement claim;
            if (mode == "NEW") {
                claim = NewClaim(call);
            } else if (mode == "UPDATE") {
                claim = Claim(call);
            } else {
                throw new Fault(27, "mode: " + mode);
            }
            var lines = Lines(call);
            SetClaim(call, claim);
            if (claim.Parent == null) {
                Table("ExpenseClaims").Add(claim);
            }
            SetLines(claim, lines);
            return new XElement("ExpenseClaim", claim.Attribute("id"));
        }

        /// <summary>the claim of the request's "id"; unknown is reason 13</summary>
        private XElement Claim(Call call) {
            return Existing("ExpenseClaims", call.Int("id"), 13);
        }

        /// <summary>a new claim of the logged-in user, not yet stored</summary>
        private XElement NewClaim(Call call) {
            return new XElement("ExpenseClaim", new XAttribute("id", NextId("ExpenseClaims")),
                new XAttribute("userId", call.User.Attribute("id").Value));
        }

        private void SetClaim(Call call, XElement claim) {
            var date = call.Date("expenseClaimDate");
            claim.SetAttributeValue("expenseClaimDate", FormatDate(date));
            claim.SetAttributeValue("claimerName", call.Text("claimerName") ?? "");
            claim.SetAttributeValue("remarks", call.Text("remarks") ?? "");
        }

        private IEnumerable<XElement> LinesOf(XElement claim) {
            return Table("Expenses").Elements().Where(e => (string)e.Attribute("claimId") == claim.Attribute("id").Value);
        }

        /// <summary>
        /// The expense lines of the request, from "size" and the [i] keys; an unknown project is
        /// reason 20, an unknown cost item 13.
        /// </summary>
        private List<XElement> Lines(Call call) {
            var lines = new List<XElement>();
            var size = call.Int("size");
            for (var i = 0; i < size; i++) {
                var index = "[" + i + "]";
                var projectId = call.Int("projectId" + index);
                Existing("Projects", projectId, 20);
                var costItemId = call.Int("costItemId" + index);
                Existing("CostItems", costItemId, 13);
                lines.Add(new XElement("Expense",
                    new XAttribute("lineNumber", call.Int("lineNumber" + index)),
                    new XAttribute("projectId", projectId),
                    new XAttribute("expenseDate", FormatDate(call.Date("expenseDate" + index))),
                    new XAttribute("costItemId", costItemId),
                    new XAttribute("amount", call.Long("amount" + index)),
                    new[] { "code", "userName", "description", "remarks", "receiptNumber" }
                        .Select(key => new XAttribute(key, call.Text(key + index) ?? ""))));
            }
            return lines;
        }

        /// <summary>replaces the claim's lines, giving each a new id</summary>
        private void SetLines(XElement claim, List<XElement> lines) {
            LinesOf(claim).Remove();
            foreach (var line in lines) {
                line.SetAttributeValue("id", NextId("Expenses"));
                line.SetAttributeValue("claimId", claim.Attribute("id").Value);
                Table("Expenses").Add(line);
            }
        }

        /// <summary>whether a yyyy/MM/dd date lies in the bounds that are given</summary>
        private static bool Within(string date, DateTime? from, DateTime? to) {
            return (from == null || string.CompareOrdinal(date, FormatDate(from.Value)) >= 0)
                && (to == null || string.CompareOrdinal(date, FormatDate(to.Value)) <= 0);
        }

        #endregion

        #region man hours

        /// <summary>
        /// Man hours by resource "id" (0 = all), project conditionId, and dateFrom, dateTo and
        /// timeCategory when they are sent.
        /// </summary>
        private object SearchManHours(Call call) {
            var resourceId = call.Int("id");
            var projectIds = Filter(call, "project", Table("Projects").Elements())
                .Select(p => (int)p.Attribute("id")).ToList();
            var from = call.OptionalDate("dateFrom");
            var to = call.OptionalDate("dateTo");
            var timeCategory = call.Has("timeCategory") ? call.Int("timeCategory").ToString() : null;
            return Table("ManHours").Elements().Where(m =>
                (resourceId == 0 || (int)m.Attribute("resourceId") == resourceId)
                && projectIds.Contains((int)m.Attribute("projectId"))
                && Within((string)m.Attribute("workedDate"), from, to)
                && (timeCategory == null || (string)m.Attribute("timeCategory") == timeCategory)).Select(m => {
                    var manHour = new XElement(m);
                    SetCodeAndName(manHour, "project", Record("Projects", (int)m.Attribute("projectId")));
                    SetCodeAndName(manHour, "resource", Record("Resources", (int)m.Attribute("resourceId")));
                    return manHour;
                });
        }

        /// <summary>
        /// Stores each line, replacing the one with the same project, resource, date, business
        /// category and time category. Unknown project is reason 20, locked project 17, unknown
        /// resource 13, a date in or before the input closed month 18.
        /// </summary>
        private object UpdateManHours(Call call) {
            Permit(call, "manHourEntry");
            var lines = new List<XElement>();
            var size = call.Int("size");
            for (var i = 0; i < size; i++) {
                var index = "[" + i + "]";
                var projectId = call.Int("projectId" + index);
                if (IsLocked(Existing("Projects", projectId, 20))) {
                    throw new Fault(17, "project is locked: " + projectId);
                }
                var resourceId = call.Int("resourceId" + index);
                Existing("Resources", resourceId, 13);
                var date = FormatDate(call.Date("workedDate" + index));
                if (string.CompareOrdinal(date.Substring(0, 7), Setting("inputClosedMonth")) <= 0) {
                    throw new Fault(18, "input is closed for " + date);
                }
                lines.Add(new XElement("ManHour", new XAttribute("projectId", projectId),
                    new XAttribute("resourceId", resourceId), new XAttribute("workedDate", date),
                    new XAttribute("businessCategory", call.Text("businessCategory" + index) ?? ""),
                    new XAttribute("timeCategory", call.Int("timeCategory" + index)),
                    new XAttribute("workedHours", call.Double("workedHours" + index).ToString(CultureInfo.InvariantCulture))));
            }
            foreach (var line in lines) {
                Stored("ManHours", Strip(line, "workedHours")).SetAttributeValue("workedHours", line.Attribute("workedHours").Value);
            }
            return null;
        }

        #endregion
    }
}
