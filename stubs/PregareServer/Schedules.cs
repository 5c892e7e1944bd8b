// Stand-in for the PREGARE server, not the real server: schedule checkout and download, and
// project items.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace PregareServer {

    public partial class StandInServer {

        /// <summary>the fields that every project item has besides its custom fields</summary>
        private static readonly string[] ITEM_FIELDS = { "name", "itemDate", "status" };

        /// <summary>the request keys of the project item calls that are no field</summary>
        private static readonly string[] ITEM_KEYS = { "id", "projectId", "updateLockedProjectItem", "attributeNames" };

        /// <summary>checkouts by project id: the user who holds it and the template id</summary>
        private readonly Dictionary<int, Tuple<XElement, int>> checkouts = new Dictionary<int, Tuple<XElement, int>>();

        #region schedules

        /// <summary>
        /// Checks out the schedule of a project with a template (1 when none is sent). Unknown
        /// project is reason 20, unknown template 21, a project without schedule rows 22, a
        /// checkout held by another user 23.
        /// </summary>
        private object ScheduleCheckOut(Call call) {
            var projectId = KnownProject(call);
            var templateId = call.Has("templateId") ? call.Int("templateId") : 1;
            Existing("ScheduleTemplates", templateId, 21);
            if (!ScheduleRows(projectId).Any()) {
                throw new Fault(22, "no schedule for project " + projectId);
            }
            Tuple<XElement, int> held;
            if (checkouts.TryGetValue(projectId, out held) && held.Item1 != call.User) {
                throw new Fault(23, "checked out by " + held.Item1.Attribute("loginName").Value);
            }
            checkouts[projectId] = Tuple.Create(call.User, templateId);
            return null;
        }

        /// <summary>
        /// The schedule that this user checked out, as CSV: the template's name and version, then
        /// the rows (task, start, end, resource); with mb=t only the rows that end on or after sd.
        /// Not checked out by this user is reason 24.
        /// </summary>
        private object ScheduleDownload(Call call) {
            var projectId = KnownProject(call);
            Tuple<XElement, int> held;
            if (!checkouts.TryGetValue(projectId, out held) || held.Item1 != call.User) {
                throw new Fault(24, "not checked out: project " + projectId);
            }
            var from = call.Text("mb") == "t" ? call.Date("sd") : (DateTime?)null;
            var template = Record("ScheduleTemplates", held.Item2);
            var csv = new StringBuilder();
            csv.Append(template.Attribute("name").Value + "," + template.Attribute("version").Value + "\r\n");
            foreach (var row in ScheduleRows(projectId).Where(r => Within((string)r.Attribute("end"), from, null))) {
                csv.Append(string.Join(",", new[] { "task", "start", "end", "resource" }
                    .Select(name => row.Attribute(name).Value)) + "\r\n");
            }
            call.File = Encoding.UTF8.GetBytes(csv.ToString());
            return null;
        }

        /// <summary>the request's projectId; unknown is reason 20</summary>
        private int KnownProject(Call call) {
            return (int)Existing("Projects", call.Int("projectId"), 20).Attribute("id");
        }

        private IEnumerable<XElement> ScheduleRows(int projectId) {
            return Table("Schedules").Elements().Where(r => (int)r.Attribute("projectId") == projectId);
        }

        #endregion

        #region project items

        private object GetProjectItem(Call call) {
            return WithAttributes(Item(call), call.All("attributeNames"), ItemTypes());
        }

        private object SearchProjectItems(Call call) {
            var projectId = KnownProject(call);
            var types = ItemTypes();
            return Table("ProjectItems").Elements().Where(i => (int)i.Attribute("projectId") == projectId)
                .Select(i => WithAttributes(i, call.All("attributeNames"), types));
        }

        /// <summary>
        /// Creates an item of the request's projectId (unknown is reason 20) from the other keys,
        /// and answers it with all its attributes.
        /// </summary>
        private object CreateProjectItem(Call call) {
            var item = new XElement("ProjectItem", new XAttribute("id", NextId("ProjectItems")),
                new XAttribute("projectId", KnownProject(call)), ITEM_FIELDS.Select(f => new XAttribute(f, "")),
                new XAttribute("lockedFlag", "false"), new XElement("Attributes"));
            SetItem(call, item);
            Table("ProjectItems").Add(item);
            return item;
        }

        /// <summary>
        /// Changes the item of the request's id from the other keys, and answers it with all its
        /// attributes; a locked item needs updateLockedProjectItem=True, else reason 26.
        /// </summary>
        private object UpdateProjectItem(Call call) {
            var item = Item(call);
            if (IsLocked(item) && !call.Flag("updateLockedProjectItem")) {
                throw new Fault(26, "project item is locked: " + item.Attribute("id").Value);
            }
            SetItem(call, item);
            return item;
        }

        private object DeleteProjectItem(Call call) {
            var item = Item(call);
            if (IsLocked(item)) {
                throw new Fault(26, "project item is locked: " + item.Attribute("id").Value);
            }
            item.Remove();
            return null;
        }

        /// <summary>the types of the custom fields that project items have, by name</summary>
        private Dictionary<string, string> ItemTypes() {
            return Table("ProjectItemFields").Elements()
                .ToDictionary(f => (string)f.Attribute("name"), f => (string)f.Attribute("type"));
        }

        /// <summary>the item of the request's id; unknown is reason 13</summary>
        private XElement Item(Call call) {
            return Existing("ProjectItems", call.Int("id"), 13);
        }

        /// <summary>
        /// Sets the item's fields from the request's keys once all are checked: a key that is no
        /// field is reason 2, an itemDate or custom value of the wrong type 27, an empty name 25.
        /// </summary>
        private void SetItem(Call call, XElement item) {
            var types = ItemTypes();
            var values = new Dictionary<string, string>();
            foreach (var key in call.Form.AllKeys.Where(k => !ITEM_KEYS.Contains(k))) {
                if (!ITEM_FIELDS.Contains(key) && !types.ContainsKey(key)) {
                    throw new Fault(2, "no such field: " + key);
                }
                DateTime date;
                var value = call.Text(key);
                values[key] = key == "itemDate" ? (value == "" || TryDate(value, out date) ? value : null)
                    : types.ContainsKey(key) ? Normalize(types[key], value) : value;
                if (values[key] == null) {
                    throw new Fault(27, "invalid value of " + key + ": " + value);
                }
            }
            string name;
            if ((values.TryGetValue("name", out name) ? name : (string)item.Attribute("name")) == "") {
                throw new Fault(25, "name is required");
            }
            foreach (var value in values) {
                if (ITEM_FIELDS.Contains(value.Key)) {
                    item.SetAttributeValue(value.Key, value.Value);
                } else {
                    SetCustom(item, value.Key, types[value.Key], value.Value);
                }
            }
        }

        #endregion
    }
}
