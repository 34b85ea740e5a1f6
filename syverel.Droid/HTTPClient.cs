/*
 * Every verb goes through Send, which rewrites the URL, adds a JSON body and the stored token, and
 * turns either the reply or any exception into an HTTPResponse. One shared HttpClient with a
 * 30-second timeout serves all calls.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using syverel.Dependencies;
using syverel.UI;
using syverel.UI.Services;

namespace syverel.Droid
{
    /// <summary>
    /// Sends the app's JSON requests, with the stored token as bearer. Env var SYVEREL_BACKEND
    /// (e.g. http://127.0.0.1:5080) replaces scheme, host and port of every URL.
    /// </summary>
    public class HTTPClient : IHTTPClient
    {
        /// <summary>
        /// Static, so every instance and call shares it. A timeout ends in an exception that Send
        /// catches, so it answers StatusCode 0.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public Task<HTTPResponse> Post(string url, string content) => Send(HttpMethod.Post, url, content);

        public Task<HTTPResponse> Put(string url, string content) => Send(HttpMethod.Put, url, content);

        public Task<HTTPResponse> Get(string url) => Send(HttpMethod.Get, url, null);

        public Task<HTTPResponse> Delete(string url) => Send(HttpMethod.Delete, url, null);

        static string Redirect(string url)
        {
            var backend = Environment.GetEnvironmentVariable("SYVEREL_BACKEND");
            if (string.IsNullOrEmpty(backend))
                return url;
            var target = new Uri(backend);
            // Only scheme, host and port are swapped: path and query of the given URL stay. A
            // malformed variable or URL throws here, outside Send's try, so the caller gets the
            // exception rather than StatusCode 0.
            return new UriBuilder(url) { Scheme = target.Scheme, Host = target.Host, Port = target.Port }.Uri.AbsoluteUri;
        }

        async Task<HTTPResponse> Send(HttpMethod method, string url, string content)
        {
            var request = new HttpRequestMessage(method, Redirect(url));
            if (content != null)
                request.Content = new StringContent(content, Encoding.UTF8, "application/json");
            // The token is read again for each request, so a login or logout applies from the next
            // call on. A null or empty token sends no Authorization header.
            var token = Configuration.AuthenticationToken;
            if (!string.IsNullOrEmpty(token))
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            try
            {
                // SendAsync does not throw on error statuses, so a 401 or 500 comes back here as a
                // normal response carrying its code and body.
                using (var response = await client.SendAsync(request))
                {
                    // Response and content headers are merged into one dictionary, with several
                    // values of a header joined by commas.
                    return new HTTPResponse
                    {
                        StatusCode = (int)response.StatusCode,
                        Content = await response.Content.ReadAsStringAsync(),
                        Headers = response.Headers.Concat(response.Content.Headers)
                            .ToDictionary(h => h.Key, h => string.Join(",", h.Value))
                    };
                }
            }
            catch (Exception e)
            {
                // No response arrived.
                return new HTTPResponse { StatusCode = 0, ErrorMessage = e.Message };
            }
        }
    }
}
