/*
 * Checks the backend connector's handling of HTTP answers, the error messages that
 * BackendException takes from a response body, and the affiliation check in the login view model.
 * Each test registers a fake HTTP client and settings in the global FreshIOC container and points
 * XDG_DATA_HOME at a new temporary folder before initializing the repository. Both the container
 * and the stored configuration are shared process-wide, and test parallelization is turned off for
 * the whole assembly.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using FreshMvvm;
using syverel.Dependencies;
using syverel.UI;
using syverel.UI.Model.DTO;
using syverel.UI.Model.Repository;
using syverel.UI.Services;
using syverel.ViewModel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace syverel.Tests
{
    /// <summary>
    /// The rules that log in, the token check and consent rest on.
    /// </summary>
    public class AccountsRulesTests
    {
        /// <summary>
        /// Returns the same canned Answer for every verb, whatever URL or body is passed.
        /// GradingTests reuses it to feed a results list.
        /// </summary>
        internal class FakeHttp : IHTTPClient
        {
            public HTTPResponse Answer;
            public Task<HTTPResponse> Post(string url, string content) => Task.FromResult(Answer);
            public Task<HTTPResponse> Put(string url, string content) => Task.FromResult(Answer);
            public Task<HTTPResponse> Get(string url) => Task.FromResult(Answer);
            public Task<HTTPResponse> Delete(string url) => Task.FromResult(Answer);
        }

        /// <summary>
        /// Its Login always succeeds with token "token-1" and the chosen affiliation. That leaves
        /// the view model's own check as the only thing that decides whether a user gets in.
        /// </summary>
        class FakeLogin : BackendConnector
        {
            public string Affiliation;
            public override Task<AuthenticateResult> Login(AuthenticateRequest ar) => Task.FromResult(new AuthenticateResult
            {
                Success = true, Token = "token-1", MetaData = new MetaData { Affiliation = Affiliation }
            });
        }

        readonly FakeHttp http = new FakeHttp();

        /// <summary>
        /// Registration replaces any client left in the container by an earlier test, so this
        /// test's fake answers every request.
        /// </summary>
        public AccountsRulesTests()
        {
            FreshIOC.Container.Register<IHTTPClient>(http);
            FreshIOC.Container.Register<ISettings>(new syverel.Droid.Settings());
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
            Repository.InitializeDatabase(false);
        }

        /// <summary>
        /// Sets the canned answer first, then runs a real ExecuteRequest, so only the status,
        /// content and error of the answer matter.
        /// </summary>
        Task<HTTPResponse> Request(int status, string content = null, string error = null)
        {
            http.Answer = new HTTPResponse { StatusCode = status, Content = content, ErrorMessage = error };
            return new BackendConnector().ExecuteRequest("https://host/x", "", "GET");
        }

        [Theory]
        [InlineData(200)]
        [InlineData(201)]
        [InlineData(202)]
        public async Task ExecuteRequestPassesSuccessStatuses(int status)
        {
            Assert.Equal(status, (await Request(status, "{}")).StatusCode);
        }

        [Fact]
        public async Task ExecuteRequestThrowsForOtherStatuses()
        {
            // A 204 is not among the accepted statuses. With no body, the error gets the generic
            // message and is not treated as a connection error.
            var noContent = await Assert.ThrowsAsync<BackendException>(() => Request(204));
            Assert.Equal("Error doing HTTP request", noContent.Message);
            Assert.False(noContent.IsConnectionError);

            // On a 401, the JSON body's message becomes the exception text, and the status is kept
            // in HTTPStatusCode.
            var unauthorized = await Assert.ThrowsAsync<BackendException>(() => Request(401, "{\"success\":false,\"message\":\"Invalid token\"}"));
            Assert.Equal("Invalid token", unauthorized.Message);
            Assert.Equal(401, unauthorized.HTTPStatusCode);

            // Status 0 counts as a connection error. The client's ErrorMessage is used when
            // present, and "Connection error" otherwise.
            var down = await Assert.ThrowsAsync<BackendException>(() => Request(0, null, "Connection refused"));
            Assert.Equal("Connection refused", down.Message);
            Assert.True(down.IsConnectionError);
            Assert.Equal("Connection error", (await Assert.ThrowsAsync<BackendException>(() => Request(0))).Message);
        }

        [Fact]
        public void BackendExceptionTakesTheMessageOfAJsonBody()
        {
            // Text is taken from the JSON body's message. A JSON body without a message falls back
            // to the generic text, and anything that is not JSON is used exactly as given.
            Assert.Equal("User locked", new BackendException("{\"success\":false,\"message\":\"User locked\"}").Message);
            Assert.Equal("Error doing HTTP request", new BackendException("{\"success\":false}").Message);
            Assert.Equal("{not json}", new BackendException("{not json}").Message);
            Assert.Equal("plain text", new BackendException("plain text").Message);
        }

        [Theory]
        [InlineData("syverel", true)]
        [InlineData("manufacturer", false)]
        [InlineData("other", false)]
        public async Task LoginLetsOnlyOwnAffiliationsIn(string affiliation, bool admitted)
        {
            // Of the three affiliations tried, only "syverel" is admitted. The other two end with
            // "Invalid Credentials" and no stored token.
            var vm = new LoginPageViewModel(null, new FakeLogin { Affiliation = affiliation })
            {
                IsTest = true, UserName = "user@syverel.example", Password = "secret"
            };

            await vm.Login();

            Assert.Equal(admitted, Configuration.AuthenticationToken == "token-1");
            Assert.Equal(admitted ? "" : "Invalid Credentials", vm.Error);
        }
    }
}
