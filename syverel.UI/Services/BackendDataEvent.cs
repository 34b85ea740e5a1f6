/*
 * JSON shape of one entry in a backend message's data list, mapping the keys event, timestamp and
 * sequenceNr.
 */
using System;
using Newtonsoft.Json;

namespace syverel.UI.Services
{
    public class BackendDataEvent
    {
        [JsonProperty(PropertyName = "event")]
        public string Event { get; set; }
        [JsonProperty(PropertyName = "timestamp")]
        public DateTime Timestamp { get; set; }
        [JsonProperty(PropertyName = "sequenceNr")]
        public string SequenceNr { get; set; }
    }
}
