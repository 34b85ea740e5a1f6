using System.Linq;
using System.Threading.Tasks;
using Backend;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace syverel.Tests
{
    /// <summary>
    /// The stand-in results and accounts servers on a free port of this machine, new for each test.
    /// </summary>
    public abstract class WithServer : IAsyncLifetime
    {
        protected WebApplication Server;
        protected string Url;

        public async Task InitializeAsync()
        {
            Server = BackendServer.Create("http://127.0.0.1:0");
            await Server.StartAsync();
            Url = Server.Urls.First();
        }

        public async Task DisposeAsync()
        {
            await Server.DisposeAsync();
        }

        /// <summary>Starts the app pointed at the server and logs in.</summary>
        internal TestApp LoggedIn(string user, TestApp app = null)
        {
            app ??= new TestApp(Url).Start();
            app.Do("type enLogin " + user);
            app.Do("type enPass secret");
            app.Do("tap btnLogin");
            return app;
        }
    }
}
