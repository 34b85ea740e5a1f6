/*
 * Builds and sends the app's backend calls: test results and locations go to a results host, while
 * login, token checks and privacy consent go to an account host, each chosen from the backend
 * environment setting when the property is read. Every request runs through ExecuteRequest, which
 * sends through the HTTP client resolved from the FreshMvvm container and turns unsuccessful
 * status codes into a BackendException. The calling methods then either turn that exception into a
 * synthetic 500 response, wrap it again with a status code, or let it pass up unchanged, so
 * callers must check which style each method uses.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using syverel.Dependencies;
using syverel.UI.Model;
using syverel.UI.Model.DTO;
using FreshMvvm;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Formatting = Newtonsoft.Json.Formatting;

namespace syverel.UI.Services
{
    /// <summary>
    /// Backend connector.
    /// </summary>
    public class BackendConnector
    {
        static string TAG = "BackendConnector";

        readonly string MobileAppUserDataPath = "/v2/mobileappuserdata";
        readonly string ResetPasswordPath = "/resetpassword";

        /// <summary>
        /// Used for login (POST) and also, with "/" plus the token appended, for token verification
        /// (GET).
        /// </summary>
        readonly string UserEndPointPath = "/SELDALIX/UserMgmt/authenticate";
        /// <summary>
        /// The trailing slash lets an email be appended directly, as UpdatePrivacyPolicy does.
        /// </summary>
        readonly string UserEndPointPathNotAuth = "/SELDALIX/UserMgmt/user/";

        IHTTPClient HTTPClient;

        public BackendConnector()
        {
            // Resolved once per instance, so IHTTPClient must be registered in the container
            // before a connector is constructed.
            HTTPClient = FreshIOC.Container.Resolve<IHTTPClient>();
        }

        public string SYVERELAppEndPointHost
        {
            get
            {
                // Resolved on every read, so a change to the environment setting takes effect on
                // the next request without recreating the connector; Custom and unknown values use
                // the development host.
                switch (FreshIOC.Container.Resolve<ISettings>().GetBackendEnvironment())
                {
                    case BackendEnvironment.Production: return "https://results-prod.example/api";
                    case BackendEnvironment.PreProd: return "https://results-preprod.example/api";
                    case BackendEnvironment.Quality: return "https://results-qa.example/api";
                    case BackendEnvironment.Development: return "https://results-dev.example/api";
                    case BackendEnvironment.Custom: return "https://results-dev.example/api";
                    default: return "https://results-dev.example/api";
                }
            }
        }

        /// <summary>
        /// Same switch as SYVERELAppEndPointHost, but without the "/api" suffix. Paths appended here
        /// start with "/SELDALIX".
        /// </summary>
        public string UserMgmtEndPointHost
        {
            get
            {
                switch (FreshIOC.Container.Resolve<ISettings>().GetBackendEnvironment())
                {
                    case BackendEnvironment.Production: return "https://accounts-prod.example";
                    case BackendEnvironment.PreProd: return "https://accounts-preprod.example";
                    case BackendEnvironment.Quality: return "https://accounts-qa.example";
                    case BackendEnvironment.Development: return "https://accounts-dev.example";
                    case BackendEnvironment.Custom: return "https://accounts-dev.example";
                    default: return "https://accounts-dev.example";
                }
            }
        }

        /// <summary>
        /// Saves the results to backend.
        /// </summary>
        /// <returns></returns>
        public async Task<HTTPResponse> SaveResults(Test test)
        {
            HTTPResponse httpResponse = null;
            try
            {
                // Null comments become an empty string, and userId comes from the logged-in user
                // in Configuration, not from the test.
                var testResultJson = JObject.FromObject(new Model.DTO.Results
                {
                    comment = test.Comments ?? "",
                    finalResult = test.Calc,
                    resultData = test.ConvertedData,
                    timestamp = test.Date,
                    userId = Configuration.LoggedInUser,
                    unit = test.Room,
                    testLocation = test.LocationDescription,
                    gpsLocation = new Model.DTO.GpsLocation
                    {
                        accuracy = test.Accuracy,
                        lat = test.Latitude,
                        lng = test.Longitude
                    }
                });

                httpResponse = await ExecuteRequest(SYVERELAppEndPointHost + "/testResults",
                    testResultJson.ToString(Formatting.None), "POST");
            }
            catch (BackendException)
            {
                // Any BackendException, whether a connection error with status 0 or a 404, reaches
                // callers as status 500; other exception types still propagate.
                httpResponse = new HTTPResponse() { StatusCode = 500 };
            }

            return httpResponse;

        }

        // get a list of locations to display in the pick-up list
        public virtual async Task<List<Location>> GetLocations()
        {
            HTTPResponse resp = null;

            Util.Log.Debug(TAG, ".GetLocations");

            try
            {
                resp =  await ExecuteRequest(SYVERELAppEndPointHost + "/testLocations", string.Empty, "GET");
                
                List<Location> res = JsonConvert.DeserializeObject<List<Location>>(resp.Content);
                
                Util.Log.Debug(TAG, ".GetLocations Completed");
                return res;
            }
            catch (Exception e)
            {
                Util.Log.Exception(TAG, ".GetLocations Fatal failure during Sync ", e);
                // The status code comes from the response when deserialization failed after a
                // successful call (e.g. 200), from the inner BackendException when the request
                // itself failed and resp is still null (e.g. 404), and is 0 otherwise, which
                // BackendException treats as a connection error.
                throw new BackendException(e.Message) { HTTPStatusCode = resp?.StatusCode ?? (e as BackendException)?.HTTPStatusCode ?? 0 };
            }
        }

        public async Task<List<Model.DTO.Results>> GetPreviousTests()
        {
            HTTPResponse resp = null;

            Util.Log.Debug(TAG, ".GetPreviousTests");

            try
            {
                resp = await ExecuteRequest(SYVERELAppEndPointHost + "/testResults", string.Empty, "GET");

                // Same endpoint as SaveResults but read with GET; the body is deserialized as a
                // JSON array of the same result objects.
                List<Model.DTO.Results> res = JsonConvert.DeserializeObject<List<Model.DTO.Results>>(resp.Content);

                Util.Log.Debug(TAG, ".GetPreviousTests Completed");
                return res;
            }
            catch (Exception e)
            {
                Util.Log.Exception(TAG, ".GetPreviousTests Fatal failure during Sync ", e);
                throw new BackendException(e.Message) { HTTPStatusCode = resp?.StatusCode ?? (e as BackendException)?.HTTPStatusCode ?? 0 };
            }
        }

        public virtual async Task<AuthenticateResult> Login(AuthenticateRequest ar)
        {
            // The product is always "syverel" and only the credentials vary.
            JObject auth = new JObject(
                new JProperty("id", ar.Login),
                new JProperty("password", ar.Password),
                new JProperty("product", "syverel")
            );

            // Called outside the try block, so HTTP failures reach the caller as the
            // BackendException from ExecuteRequest; only a body that fails to deserialize is
            // wrapped, carrying the status of the successful response.
            var response = await ExecuteRequest(UserMgmtEndPointHost + UserEndPointPath,
                auth.ToString(Formatting.None), "POST");

            try
            {
                return JsonConvert.DeserializeObject<AuthenticateResult>(response.Content);
            }
            catch (Exception e)
            {
                throw new BackendException(e.Message) { HTTPStatusCode = response.StatusCode };
            }
        }

        public async Task<AuthenticateResult> VerifyToken(VerifyTokenRequest authenticationToken)
        {
            // The token is appended as a path segment after the authenticate path; failures from
            // ExecuteRequest propagate unchanged.
            var r = await ExecuteRequest(UserMgmtEndPointHost + UserEndPointPath + "/"
                + authenticationToken.AuthenticationToken,
                string.Empty, "GET");
            return JsonConvert.DeserializeObject<AuthenticateResult>(r?.Content);
        }

        public async Task<HTTPResponse> UpdatePrivacyPolicy(string email)
        {
            // The email is inserted between the user prefix and "/update", and the current
            // authentication token goes in the query string rather than a header.
            string path = UserMgmtEndPointHost + UserEndPointPathNotAuth + email + "/update?token=" + Configuration.AuthenticationToken;

            HTTPResponse httpResponse = null;

            try
            {
                // The body is {"IsPrivacyPolicyAccepted":true}, so this call can only grant
                // consent, never withdraw it.
                JObject consent = new JObject(
                    new JProperty("IsPrivacyPolicyAccepted", true)
                    );

                httpResponse = await ExecuteRequest(path, consent.ToString(Formatting.None), "PUT");

            }
            catch (BackendException)
            {
                // As in SaveResults, any BackendException becomes a synthetic 500 response.
                httpResponse = new HTTPResponse() { StatusCode = 500 };
            }

            return httpResponse;
        }

        public async Task<HTTPResponse> ExecuteRequest(string url, string content, string requestType)
        {
            Util.Log.Debug(TAG, "Doing HTTP " + requestType + " request");
            
            HTTPResponse resp = null;
            // Only the exact uppercase names POST, PUT, GET and DELETE select a client call, and
            // the content argument is used only by POST and PUT.
            if (requestType.Equals("POST"))
            {
                resp = await HTTPClient.Post(url, content);
            }
            if (requestType.Equals("PUT"))
            {
                resp = await HTTPClient.Put(url, content);
            }
            if (requestType.Equals("GET"))
            {
                resp = await HTTPClient.Get(url);
            }
            if (requestType.Equals("DELETE"))
            {
                resp = await HTTPClient.Delete(url);
            }

  
            Util.Log.Debug(TAG, "Response Code    : " + resp.StatusCode);
            Util.Log.Debug(TAG, "Response Error   : " + resp?.ErrorMessage);

            bool isConnectionError = false;
            string errorMessage = null;

            // Status 0 means no HTTP response was received; the client's error message is
            // preferred, otherwise a fixed text is used.
            if (resp.StatusCode == 0)
            {
                isConnectionError = true;
                if (!string.IsNullOrEmpty(resp.ErrorMessage))
                {
                    errorMessage = resp.ErrorMessage;
                }
                else
                {
                    errorMessage = "Connection error";
                }
            }

            // Only 200, 201 and 202 count as success, so 204 or any 3xx also throws; the message
            // falls back to the response body, which BackendException unpacks when it is JSON.
            if (resp.StatusCode != 200 && resp.StatusCode != 202 && resp.StatusCode != 201
                  && resp.StatusCode != 0)
            {
                isConnectionError = true;
                if (!string.IsNullOrEmpty(resp.ErrorMessage))
                {
                    errorMessage = resp.ErrorMessage;
                }
                else
                {
                    errorMessage = resp.Content;
                }
            }

            if (isConnectionError)
            {
                // Reached when both ErrorMessage and Content are empty, for example a 500 with no
                // body.
                if (string.IsNullOrEmpty(errorMessage))
                {
                   errorMessage = "Error doing HTTP request";
                }

                // The exception's IsConnectionError is derived from the status code alone, so it
                // is true only for the status 0 case, although this local flag is set for both
                // failure kinds.
                throw new BackendException(errorMessage) {HTTPStatusCode = resp.StatusCode};
            }
            else
            {
                return resp;
            }
        }
    }
}
