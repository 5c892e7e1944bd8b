using System;
using System.Net;
using System.Net.Sockets;
using PregareServer;

namespace ZalriTra.Pregare.Tests {

    /// <summary>
    /// A fresh PREGARE stand-in server on a free loopback port, for one test class.
    /// </summary>
    public class ServerFixture : IDisposable {

        public readonly StandInServer Server;

        public ServerFixture()
            : this(null) {
        }

        protected ServerFixture(string basicAuth) {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Server = new StandInServer("http://127.0.0.1:" + port + "/PREGARE/", null, basicAuth);
            Server.Start();
        }

        /// <summary>
        /// A client logged in as one of the seed users, whose password is the name plus "-pass".
        /// </summary>
        public IPregare Login(string user = "yamada") {
            IPregare pregare = new PregareImpl();
            pregare.Login(user, user + "-pass", Server.BaseUrl);
            return pregare;
        }

        public void Dispose() {
            Server.Stop();
        }
    }

    /// <summary>
    /// A stand-in server that wants the Basic credentials pregare:secret on every request.
    /// </summary>
    public class BasicAuthServerFixture : ServerFixture {

        public BasicAuthServerFixture()
            : base("pregare:secret") {
        }
    }
}
