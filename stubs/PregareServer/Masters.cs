// Stand-in for the PREGARE server, not the real server: sessions, settings, master lists and
// projects.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace PregareServer {

    public partial class StandInServer {

        private object LogIn(Call call) {
            var user = Table("Users").Elements().FirstOrDefault(u =>
                (string)u.Attribute("loginName") == call.Text("username")
                && (string)u.Attribute("password") == call.Text("password"));
            if (user == null) {
                throw new Fault(11, "wrong user name or password");
            }
            var sessionId = Guid.NewGuid().ToString("N");
            sessions[sessionId] = user;
            call.Response.AddHeader("Set-Cookie", SESSION_COOKIE + "=" + sessionId + "; Path=/");
            return Strip(user, "password", "expenseEntry", "manHourEntry");
        }

        private object LogOut(Call call) {
            sessions.Remove(call.SessionId);
            return null;
        }

        /// <summary>
        /// Answers OK when the user has the permission, else reason 12.
        /// </summary>
        private object Permit(Call call, string permission) {
            if ((string)call.User.Attribute(permission) != "true") {
                throw new Fault(12, "no " + permission + " permission");
            }
            return null;
        }

        private object GetSettings(Call call) {
            return data.Element("Settings");
        }

        private object SearchCostItems(Call call) {
            var items = Table("CostItems").Elements();
            if (call.Has("aggregation")) {
                var aggregation = call.Int("aggregation").ToString();
                items = items.Where(c => (string)c.Attribute("aggregation") == aggregation);
            }
            return items;
        }

        private object SearchConditions(Call call) {
            return VisibleConditions(call, call.Text("objectName")).Select(c =>
                new XElement("Condition", c.Attribute("id"), c.Attribute("name"), c.Attribute("publicity")));
        }

        private object SearchBusinessCategories(Call call) {
            return Table("BusinessCategories").Elements().OrderBy(c => (int)c.Attribute("order"));
        }

        private object SearchManHourEntryResources(Call call) {
            return Filter(call, "resource", Table("Resources").Elements());
        }

        private object SearchScheduleTemplates(Call call) {
            return Table("ScheduleTemplates").Elements();
        }

        /// <summary>
        /// Projects by exact projectCode when it is sent, else by conditionId.
        /// </summary>
        private object SearchProjects(Call call) {
            var projects = Table("Projects").Elements();
            if (call.Has("projectCode")) {
                projects = projects.Where(p => (string)p.Attribute("code") == call.Text("projectCode"));
            } else {
                projects = Filter(call, "project", projects);
            }
            var types = ProjectAttributeTypes();
            return projects.Select(p => WithAttributes(p, call.All("attributeNames"), types, "members"));
        }

        /// <summary>the types of the custom attributes that projects hold, by name</summary>
        private Dictionary<string, string> ProjectAttributeTypes() {
            var types = new Dictionary<string, string>();
            foreach (var custom in Table("Projects").Elements().Elements("Attributes").Elements()) {
                types[(string)custom.Attribute("name")] = (string)custom.Attribute("type");
            }
            return types;
        }

        /// <summary>
        /// Projects that have the logged-in user's resource as a member, under the condition.
        /// </summary>
        private object SearchManHourEntryProjects(Call call) {
            var resourceCode = (string)call.User.Attribute("resourceCode");
            var projects = Table("Projects").Elements().Where(p =>
                ((string)p.Attribute("members")).Split(' ').Contains(resourceCode));
            var types = ProjectAttributeTypes();
            return Filter(call, "project", projects)
                .Select(p => WithAttributes(p, call.All("attributeNames"), types, "members"));
        }

        /// <summary>
        /// Public conditions of that object, and the private ones that the user owns.
        /// </summary>
        private IEnumerable<XElement> VisibleConditions(Call call, string objectName) {
            return Table("Conditions").Elements().Where(c => (string)c.Attribute("objectName") == objectName
                && ((string)c.Attribute("publicity") == "PUBLIC"
                    || (string)c.Attribute("owner") == (string)call.User.Attribute("id")));
        }

        /// <summary>
        /// The records that the request's conditionId selects: those whose field equals the
        /// condition's value; 0 selects all, and a condition the user can't see is reason 13.
        /// </summary>
        private IEnumerable<XElement> Filter(Call call, string objectName, IEnumerable<XElement> records) {
            var conditionId = call.Int("conditionId");
            if (conditionId == 0) {
                return records;
            }
            var condition = VisibleConditions(call, objectName).FirstOrDefault(c => (int)c.Attribute("id") == conditionId);
            if (condition == null) {
                throw new Fault(13, "no such condition: " + conditionId);
            }
            var field = (string)condition.Attribute("field");
            var value = (string)condition.Attribute("value");
            return records.Where(r => Field(r, field) == value);
        }
    }
}
