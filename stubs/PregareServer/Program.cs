// Stand-in for the PREGARE server, not the real server: the console program that starts it.
using System;

namespace PregareServer {

    /// <summary>
    /// Starts the stand-in server and serves until Enter or Ctrl+C.
    /// </summary>
    internal static class Program {

        /// <summary>
        /// Options: --url URL (default http://127.0.0.1:8080/PREGARE/), --data FILE (default the
        /// data.xml beside the program) and --basic-auth USER:PASSWORD.
        /// </summary>
        private static int Main(string[] args) {
            string url = "http://127.0.0.1:8080/PREGARE/", dataFile = null, basicAuth = null;
            for (var i = 0; i < args.Length; i += 2) {
                var value = i + 1 < args.Length ? args[i + 1] : null;
                if (args[i] == "--url" && value != null) {
                    url = value;
                } else if (args[i] == "--data" && value != null) {
                    dataFile = value;
                } else if (args[i] == "--basic-auth" && value != null) {
                    basicAuth = value;
                } else {
                    Console.Error.WriteLine("usage: PregareServer.exe [--url URL] [--data FILE] [--basic-auth USER:PASSWORD]");
                    return 2;
                }
            }
            var server = new StandInServer(url, dataFile, basicAuth);
            server.Start();
            Console.WriteLine("PREGARE stand-in serving; base URL for Login: " + server.BaseUrl);
            Console.WriteLine("Press Enter to stop.");
            Console.ReadLine();
            server.Stop();
            return 0;
        }
    }
}
