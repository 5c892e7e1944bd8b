// Stand-in for the PREGARE server, not the real server: the CSV uploads of projects, programs,
// budgets, revenues, expenses and man hours.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace PregareServer {

    public partial class StandInServer {

        /// <summary>the fields of a project or program CSV besides the custom attributes, and their types</summary>
        private static readonly Dictionary<string, string> PROJECT_FIELDS = new Dictionary<string, string> {
            { "code", "String" }, { "name", "String" }, { "fiscalYear", "Integer" },
            { "startYearMonth", "YearMonth" }, { "endYearMonth", "YearMonth" }
        };

        /// <summary>
        /// Each row updates the record with its code or creates it; a locked one is skipped unless
        /// updateLockedProjects. The fields are the CSV's columns: the project fields or the
        /// custom attributes that projects have.
        /// </summary>
        private object UpsertByCsv(Call call, string table, string element) {
            var fields = (call.Text("fields") ?? "").Split(',');
            var types = new Dictionary<string, string>(PROJECT_FIELDS);
            foreach (var custom in ProjectAttributeTypes()) {
                types[custom.Key] = custom.Value;
            }
            var unknown = fields.FirstOrDefault(f => !types.ContainsKey(f));
            if (unknown != null) {
                throw new Fault(19, "unknown field: " + unknown);
            }
            var codeIndex = Array.IndexOf(fields, "code");
            if (codeIndex < 0) {
                throw new Fault(19, "the field code is required");
            }
            var rows = CsvRows(call, fields.Length, fields.Length);
            var values = rows.Select(row => fields.Select((f, i) => Cell(row, i, types[f], i != codeIndex)).ToArray()).ToList();

            var result = new CsvResult();
            for (var r = 0; r < rows.Count; r++) {
                var code = values[r][codeIndex];
                var record = RecordByCode(table, code);
                if (record != null && IsLocked(record) && !call.Flag("updateLockedProjects")) {
                    result.Skip(rows[r], code, "project is locked");
                    continue;
                }
                var what = "updated";
                if (record == null) {
                    record = new XElement(element, new XAttribute("id", NextId(table)), new XAttribute("code", code),
                        PROJECT_FIELDS.Keys.Skip(1).Select(f => new XAttribute(f, "")),
                        new XAttribute("lockedFlag", 0), new XAttribute("members", ""), new XElement("Attributes"));
                    Table(table).Add(record);
                    what = "created";
                }
                for (var i = 0; i < fields.Length; i++) {
                    if (PROJECT_FIELDS.ContainsKey(fields[i])) {
                        record.SetAttributeValue(fields[i], values[r][i]);
                    } else {
                        SetCustom(record, fields[i], types[fields[i]], values[r][i]);
                    }
                }
                result.Done(rows[r], code, what);
            }
            return result.ToString();
        }

        /// <summary>
        /// Rows projectCode,costItemCode,yearMonth,amount set the amount of the budget(s) that
        /// budgetType picks.
        /// </summary>
        private object UploadBudgets(Call call) {
            var budgetType = call.Text("budgetType");
            var budgetTypes = budgetType == "BOTH" ? new[] { "ESTIMATED", "EFFECTIVE" } : new[] { budgetType };
            var rows = CsvRows(call, 4, 4).Select(row => new {
                Row = row, Month = Cell(row, 2, "YearMonth"), Amount = Cell(row, 3, "Long")
            }).ToList();
            var result = new CsvResult();
            foreach (var row in rows) {
                var code = row.Row.Cells[0];
                var costItemCode = row.Row.Cells[1];
                var skip = SkipReason(call, RecordByCode("Projects", code), row.Month)
                    ?? CostItemSkipReason(call, RecordByCode("CostItems", costItemCode));
                if (skip != null) {
                    result.Skip(row.Row, code, skip);
                    continue;
                }
                foreach (var type in budgetTypes) {
                    Stored("Budgets", new XElement("Budget", new XAttribute("type", type), new XAttribute("projectCode", code),
                        new XAttribute("costItemCode", costItemCode), new XAttribute("yearMonth", row.Month)))
                        .SetAttributeValue("amount", row.Amount);
                }
                result.Done(row.Row, code, string.Join(" ", budgetTypes.Select(t => t + "=" + row.Amount)));
            }
            return result.ToString();
        }

        /// <summary>
        /// Rows projectCode,yearMonth,amount set the revenue(s) that revenueType picks; totalize
        /// adds the amount to the stored one.
        /// </summary>
        private object UploadRevenues(Call call) {
            var revenueType = call.Text("revenueType");
            var revenueTypes = revenueType == "BOTH" ? new[] { "PLANNED", "ACTUAL" } : new[] { revenueType };
            var rows = CsvRows(call, 3, 3).Select(row => new {
                Row = row, Month = Cell(row, 1, "YearMonth"), Amount = long.Parse(Cell(row, 2, "Long"))
            }).ToList();
            var result = new CsvResult();
            foreach (var row in rows) {
                var code = row.Row.Cells[0];
                var skip = SkipReason(call, RecordByCode("Projects", code), row.Month);
                if (skip != null) {
                    result.Skip(row.Row, code, skip);
                    continue;
                }
                var amounts = revenueTypes.Select(type => {
                    var stored = Stored("Revenues", new XElement("Revenue", new XAttribute("type", type),
                        new XAttribute("projectCode", code), new XAttribute("yearMonth", row.Month)));
                    var amount = row.Amount + (call.Flag("totalize") ? (long?)stored.Attribute("amount") ?? 0 : 0);
                    stored.SetAttributeValue("amount", amount);
                    return type + "=" + amount;
                }).ToList();
                result.Done(row.Row, code, string.Join(" ", amounts));
            }
            return result.ToString();
        }

        /// <summary>
        /// Rows projectCode,costItemCode,expenseDate,amount,description add uploaded expenses
        /// dated in dateFrom..dateTo; deleteExisting first removes those of that period.
        /// </summary>
        private object UploadExpenses(Call call) {
            var from = call.Date("dateFrom");
            var to = call.Date("dateTo");
            var rows = CsvRows(call, 5, 5).Select(row => new {
                Row = row, Date = Cell(row, 2, "Day"), Amount = Cell(row, 3, "Long")
            }).ToList();
            var result = new CsvResult();
            if (call.Flag("deleteExisting")) {
                var existing = Table("UploadedExpenses").Elements()
                    .Where(e => Within((string)e.Attribute("expenseDate"), from, to)).ToList();
                existing.Remove();
                result.Note("deleted " + existing.Count + " uploaded expenses of the period");
            }
            foreach (var row in rows) {
                var code = row.Row.Cells[0];
                var costItemCode = row.Row.Cells[1];
                var skip = !Within(row.Date, from, to) ? "outside the upload period"
                    : SkipReason(call, RecordByCode("Projects", code), row.Date.Substring(0, 7))
                        ?? CostItemSkipReason(call, RecordByCode("CostItems", costItemCode));
                if (skip != null) {
                    result.Skip(row.Row, code, skip);
                    continue;
                }
                Table("UploadedExpenses").Add(new XElement("UploadedExpense", new XAttribute("projectCode", code),
                    new XAttribute("costItemCode", costItemCode), new XAttribute("expenseDate", row.Date),
                    new XAttribute("amount", row.Amount), new XAttribute("description", row.Row.Cells[4])));
                result.Done(row.Row, code, "added " + row.Amount);
            }
            return result.ToString();
        }

        /// <summary>
        /// Rows projectCode,resourceCode,workedDate,workedHours[,businessCategory[,timeCategory]]
        /// dated in dateFrom..dateTo set man hours; totalize adds the hours to the stored ones.
        /// </summary>
        private object UploadManHours(Call call) {
            var from = call.Date("dateFrom");
            var to = call.Date("dateTo");
            var rows = CsvRows(call, 4, 6).Select(row => new {
                Row = row, Date = Cell(row, 2, "Day"),
                Hours = double.Parse(Cell(row, 3, "Double"), CultureInfo.InvariantCulture),
                Category = row.Cells.Length > 4 ? row.Cells[4] : "",
                TimeCategory = row.Cells.Length > 5 ? Cell(row, 5, "Integer") : "0"
            }).ToList();
            var result = new CsvResult();
            foreach (var row in rows) {
                var code = row.Row.Cells[0];
                var project = RecordByCode("Projects", code);
                var resource = RecordByCode("Resources", row.Row.Cells[1]);
                var skip = !Within(row.Date, from, to) ? "outside the upload period"
                    : SkipReason(call, project, row.Date.Substring(0, 7)) ?? (resource == null ? "no such resource" : null);
                if (skip != null) {
                    result.Skip(row.Row, code, skip);
                    continue;
                }
                var stored = Stored("ManHours", new XElement("ManHour", new XAttribute("projectId", project.Attribute("id").Value), new XAttribute("resourceId", resource.Attribute("id").Value),
                    new XAttribute("workedDate", row.Date), new XAttribute("businessCategory", row.Category),
                    new XAttribute("timeCategory", row.TimeCategory)));
                var hours = row.Hours + (call.Flag("totalize") ? (double?)stored.Attribute("workedHours") ?? 0 : 0);
                stored.SetAttributeValue("workedHours", hours.ToString(CultureInfo.InvariantCulture));
                result.Done(row.Row, code, hours.ToString(CultureInfo.InvariantCulture) + " hours");
            }
            return result.ToString();
        }

        /// <summary>
        /// Why a row of that project and month is skipped, or null: the project is unknown, locked
        /// without updateLockedProjects, the month is outside its period, or in or before the
        /// closed month without updateClosedMonthsData.
        /// </summary>
        private string SkipReason(Call call, XElement project, string month) {
            if (project == null) {
                return "no such project";
            }
            if (IsLocked(project) && !call.Flag("updateLockedProjects")) {
                return "project is locked";
            }
            if (string.CompareOrdinal(month, (string)project.Attribute("startYearMonth")) < 0
                || string.CompareOrdinal(month, (string)project.Attribute("endYearMonth")) > 0) {
                return "outside the project period";
            }
            if (string.CompareOrdinal(month, Setting("closedMonth")) <= 0 && !call.Flag("updateClosedMonthsData")) {
                return "closed month";
            }
            return null;
        }

        /// <summary>
        /// Why a row of that cost item is skipped, or null: totalize takes aggregation cost items
        /// only, its absence breakdown cost items only.
        /// </summary>
        private static string CostItemSkipReason(Call call, XElement costItem) {
            if (costItem == null) {
                return "no such cost item";
            }
            var totalize = call.Flag("totalize");
            if (((string)costItem.Attribute("aggregation") == "1") != totalize) {
                return totalize ? "not an aggregation cost item" : "not a breakdown cost item";
            }
            return null;
        }

        /// <summary>
        /// The stored record whose attributes equal all those of the key; a copy of the key is
        /// stored first when there is none.
        /// </summary>
        private XElement Stored(string table, XElement key) {
            var stored = Table(table).Elements().FirstOrDefault(e =>
                key.Attributes().All(a => (string)e.Attribute(a.Name) == a.Value));
            if (stored == null) {
                stored = new XElement(key);
                Table(table).Add(stored);
            }
            return stored;
        }

        /// <summary>
        /// The rows of csvData after the header row when skipHeaderRow; blank lines are left out,
        /// and a row with a column count outside min..max is reason 19.
        /// </summary>
        private static List<CsvRow> CsvRows(Call call, int min, int max) {
            var rows = new List<CsvRow>();
            var lines = (call.Text("csvData") ?? "").Replace("\r\n", "\n").Split('\n');
            for (var i = call.Flag("skipHeaderRow") ? 1 : 0; i < lines.Length; i++) {
                if (lines[i].Trim() == "") {
                    continue;
                }
                var row = new CsvRow { Line = i + 1, Cells = SplitCsv(lines[i]) };
                if (row.Cells.Length < min || row.Cells.Length > max) {
                    throw new Fault(19, "line " + row.Line + ": " + row.Cells.Length + " columns");
                }
                rows.Add(row);
            }
            return rows;
        }

        /// <summary>the cells of a CSV line; a cell in double quotes may hold commas and "" for a quote</summary>
        private static string[] SplitCsv(string line) {
            var cells = new List<string>();
            var cell = new StringBuilder();
            var quoted = false;
            for (var i = 0; i < line.Length; i++) {
                var c = line[i];
                if (quoted && c == '"' && i + 1 < line.Length && line[i + 1] == '"') {
                    cell.Append(c);
                    i++;
                } else if (c == '"') {
                    quoted = !quoted;
                } else if (c == ',' && !quoted) {
                    cells.Add(cell.ToString());
                    cell.Clear();
                } else {
                    cell.Append(c);
                }
            }
            cells.Add(cell.ToString());
            return cells.ToArray();
        }

        /// <summary>
        /// The stored form of a CSV cell of the type (an attribute type, YearMonth or Day); a value
        /// that doesn't fit, or an empty one that isn't optional, is reason 19 with its line.
        /// </summary>
        private static string Cell(CsvRow row, int index, string type, bool optional = false) {
            var value = row.Cells[index];
            DateTime date;
            var stored = value == "" ? (optional ? "" : null)
                : type == "YearMonth" ? (IsYearMonth(value) ? value : null)
                : type == "Day" ? (TryDate(value, out date) ? value : null)
                : Normalize(type, value);
            if (stored == null) {
                throw new Fault(19, "line " + row.Line + ": bad value in column " + (index + 1) + ": " + value);
            }
            return stored;
        }
    }

    /// <summary>
    /// A CSV line: its line number in the upload and its cells.
    /// </summary>
    internal class CsvRow {
        public int Line;
        public string[] Cells;
    }

    /// <summary>
    /// The result text of an upload: a line per row (line number, key, what was done or why it
    /// was skipped) and a closing count line.
    /// </summary>
    internal class CsvResult {
        private readonly StringBuilder text = new StringBuilder();
        private int done;
        private int skipped;

        public void Note(string line) {
            text.Append(line).Append('\n');
        }

        public void Done(CsvRow row, string key, string what) {
            done++;
            Note(row.Line + "," + key + "," + what);
        }

        public void Skip(CsvRow row, string key, string why) {
            skipped++;
            Note(row.Line + "," + key + ",skipped: " + why);
        }

        public override string ToString() {
            return text.ToString() + done + " done, " + skipped + " skipped";
        }
    }
}
