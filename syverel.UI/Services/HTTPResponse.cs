/*
 * Raw result of one HTTP call; ExecuteRequest treats StatusCode 0 as no response and prefers
 * ErrorMessage over Content for failure text.
 */
using System.Collections.Generic;

namespace syverel.UI.Services
{
    public class HTTPResponse
    {
        public int StatusCode { get; set; }
        public string Content { get; set; }

        public Dictionary<string, string> Headers { get; set; }

        public string ErrorMessage { get; set; }
    }
}
