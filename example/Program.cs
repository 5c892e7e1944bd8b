using System;

namespace ZalriTra.Pregare.Example {

    /// <summary>
    /// The library's example: logs in to a PREGARE server, prints the user, the settings and the
    /// projects, and logs out.
    /// </summary>
    internal static class Program {

        /// <summary>
        /// Arguments: the base URL of the server, a user name and a password.
        /// </summary>
        private static int Main(string[] args) {
            if (args.Length != 3) {
                Console.Error.WriteLine("usage: Example.exe BASE_URL USER PASSWORD");
                return 2;
            }
            IPregare pregare = new PregareImpl();
            try {
                var user = pregare.Login(args[1], args[2], args[0]);
                Console.WriteLine("User: " + user.LoginName + " (" + user.FirstName + " " + user.LastName + ", " + user.Section + ")");

                var settings = pregare.GetSystemSettings();
                Console.WriteLine("Settings: fiscal year from month " + settings.FiscalMonthStart
                    + ", closed month " + settings.ClosedMonth + ", " + settings.DailyWorkHours + " work hours a day");

                foreach (var project in pregare.GetProjectList(0)) {
                    Console.WriteLine("Project " + project.Code + ": " + project.Name
                        + " (" + project.StartYearMonth + " - " + project.EndYearMonth + ")");
                }
                pregare.Logout();
                return 0;
            } catch (PregareInvalidUserException e) {
                Console.WriteLine(e.Message);
                return 1;
            }
        }
    }
}
