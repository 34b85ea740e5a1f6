using System.Threading.Tasks;
using syverel.UI.Services;

namespace syverel.Dependencies
{
    /// <summary>
    /// The platform's HTTP client. A request that gets no response answers StatusCode 0.
    /// </summary>
    public interface IHTTPClient
    {
        Task<HTTPResponse> Post(string url, string content);
        Task<HTTPResponse> Put(string url, string content);
        Task<HTTPResponse> Get(string url);
        Task<HTTPResponse> Delete(string url);
    }
}
