/*
 * Deserialized form of a JSON error body from the backend, holding its success flag, message text
 * and list of data events.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace syverel.UI.Services
{
    public class BackendMessage
    {
        [JsonProperty(PropertyName = "success")]
        public bool Success { get; set; }
        [JsonProperty(PropertyName = "message")]
        public string Message { get; set; }
        [JsonProperty(PropertyName = "data")]
        public List<BackendDataEvent> DataEvents { get; set; }
    }
}
