/*
 * Exception for failed backend calls that keeps the HTTP status code and also unpacks the message
 * text when it is JSON. The base exception message becomes the JSON "message" field, and the whole
 * text is deserialized into a BackendMessage; plain text passes through unchanged and leaves an
 * empty BackendMessage.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace syverel.UI.Services
{
    public class BackendException : Exception
    {
        public int HTTPStatusCode { get; set; }
        public bool IsBusinessException { get; set; }
        /// <summary>
        /// Status 0 is how ExecuteRequest reports that no response arrived.
        /// </summary>
        public bool IsConnectionError { get { return HTTPStatusCode == 0; } }

        BackendMessage _backendMessage = new BackendMessage();
        internal BackendMessage BackendMessage { get { return _backendMessage; } set { _backendMessage = value; } }


        public BackendException(string message) : base(ParseMessage(message))
        {
            ParseBackendMessage(message);
        }

        public BackendException(string message, Exception inner) : base(ParseMessage(message), inner)
        {
            ParseBackendMessage(message);
        }

        static bool IsValidJson(string input)
        {
            input = input.Trim();
            // The bracket check is a cheap filter before the full parse; whitespace is trimmed
            // first, so padded JSON still qualifies.
            if ((input.StartsWith("{", StringComparison.Ordinal) && input.EndsWith("}", StringComparison.Ordinal)) || //For object
                (input.StartsWith("[", StringComparison.Ordinal) && input.EndsWith("]", StringComparison.Ordinal)))   //For array
            {
                try
                {
                    JToken.Parse(input);
                    return true;
                }
                catch (JsonReaderException)
                {
                    return false;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return false;
        }

        private static string ParseMessage(string message)
        {
            if (IsValidJson(message))
            {
                var obj = JObject.Parse(message);
                // For {"success":false,"message":"Bad id"} the exception message becomes "Bad id";
                // a missing or empty message gives the fixed fallback text.
                message = (string)obj["message"];
                if (string.IsNullOrEmpty(message))
                {
                    message = "Error doing HTTP request";
                }
                return message;
            }
            else
            {
                return message;
            }
        }

        private void ParseBackendMessage(string message)
        {
            if (IsValidJson(message))
            {
                _backendMessage = JsonConvert.DeserializeObject<BackendMessage>(message);
            }
        }
    }
}
