using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Backend;
using Microsoft.AspNetCore.Builder;
using syverel.UI;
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

        /// <summary>Saves a result for the logged-in user as the app does.</summary>
        internal async Task Save(TestApp app, string unit, string timestamp, string frame)
        {
            var http = new HttpClient();
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", app.Phone.OnUi(() => Configuration.AuthenticationToken));
            var result = $"{{\"comment\":\"\",\"finalResult\":0,\"resultData\":\"{frame}\",\"timestamp\":\"{timestamp}\","
                + $"\"unit\":\"{unit}\",\"testLocation\":\"Kitchen\",\"gpsLocation\":{{\"accuracy\":0,\"lat\":0,\"lng\":0}}}}";
            (await http.PostAsync(Url + "/api/testResults", new StringContent(result, Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();
        }
    }
}
