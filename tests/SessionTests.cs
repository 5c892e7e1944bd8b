/*
 * Checks the client's session handling. Some checks fail before anything is sent: a call before
 * login, an empty URL and an empty user name. Login and logout are checked against a shared
 * server, as are a wrong password and a base path the server does not serve. A second server
 * demands Basic credentials: without them Login fails with the challenge's scheme and realm, and
 * with Credential set both Login and later calls succeed.
 */
using System.Net;
using Xunit;

namespace ZalriTra.Pregare.Tests {

    /// <summary>
    /// What fails before any request is sent.
    /// </summary>
    public class OfflineTests {

        [Fact]
        public void CallBeforeLoginThrowsNotLoggedInWithoutARequest() {
            // No base URL is set, so any request would fail with another exception.
            IPregare pregare = new PregareImpl();
            Assert.Throws<PregareNotLoggedInException>(() => pregare.GetSystemSettings());
            // The failed call leaves the client logged out.
            Assert.False(pregare.IsLoggedIn());
        }

        [Fact]
        public void LoginChecksUrlAndUserName() {
            IPregare pregare = new PregareImpl();
            Assert.Throws<PregareInvalidUrlException>(() => pregare.Login("yamada", "yamada-pass", ""));
            // An empty user name is refused even though the URL points at a closed port, so it is
            // checked before any connection.
            Assert.Throws<PregareInvalidUserException>(() => pregare.Login("", "yamada-pass", "http://127.0.0.1:1/PREGARE"));
        }
    }

    public class SessionTests : IClassFixture<ServerFixture> {

        private readonly ServerFixture fixture;

        public SessionTests(ServerFixture fixture) {
            this.fixture = fixture;
        }

        [Fact]
        public void LoginReturnsTheUserAndLogoutEndsTheSession() {
            IPregare pregare = new PregareImpl();
            var user = pregare.Login("yamada", "yamada-pass", fixture.Server.BaseUrl);
            Assert.Equal(1, user.Id);
            Assert.Equal("yamada", user.LoginName);
            Assert.Equal("Yamada", user.LastName);
            Assert.Equal("R001", user.ResourceCode);
            Assert.True(pregare.IsLoggedIn());

            // After logout, calls fail with not-logged-in, the same as before login.
            pregare.Logout();
            Assert.False(pregare.IsLoggedIn());
            Assert.Throws<PregareNotLoggedInException>(() => pregare.GetSystemSettings());
        }

        [Fact]
        public void WrongPasswordThrowsInvalidUser() {
            IPregare pregare = new PregareImpl();
            Assert.Throws<PregareInvalidUserException>(() => pregare.Login("yamada", "wrong", fixture.Server.BaseUrl));
            Assert.False(pregare.IsLoggedIn());
        }

        [Fact]
        public void BaseUrlThatIsNotServedThrowsInvalidUrl() {
            IPregare pregare = new PregareImpl();
            // Swapping only the path keeps host and port valid, so the failure comes from the
            // unserved path.
            var other = fixture.Server.BaseUrl.Replace("/PREGARE", "/OTHER");
            Assert.Throws<PregareInvalidUrlException>(() => pregare.Login("yamada", "yamada-pass", other));
        }
    }

    public class BasicAuthTests : IClassFixture<BasicAuthServerFixture> {

        private readonly BasicAuthServerFixture fixture;

        public BasicAuthTests(BasicAuthServerFixture fixture) {
            this.fixture = fixture;
        }

        [Fact]
        public void WithoutCredentialThrowsUnauthorized() {
            IPregare pregare = new PregareImpl();
            var e = Assert.Throws<PregareUnauthorizedException>(() => pregare.Login("yamada", "yamada-pass", fixture.Server.BaseUrl));
            Assert.Equal("Basic", e.Scheme);
            Assert.Equal("PREGARE", e.Realm);
        }

        [Fact]
        public void WithCredentialTheCallsGoThrough() {
            IPregare pregare = new PregareImpl();
            // Credential must be set before Login, and it carries over to later calls such as
            // GetSystemSettings.
            pregare.Credential = new NetworkCredential("pregare", "secret");
            Assert.Equal("yamada", pregare.Login("yamada", "yamada-pass", fixture.Server.BaseUrl).LoginName);
            Assert.Equal(4, pregare.GetSystemSettings().FiscalMonthStart);
        }
    }
}
