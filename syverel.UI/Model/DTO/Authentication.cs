/*
 * Data shapes for a login request and its result, and for checking a stored token again; they
 * contain no logic.
 */
namespace syverel.UI.Model.DTO
{
    public class AuthenticateRequest
    {
        public string Login { get; set; }
        public string Password { get; set; }
    }

    public class AuthenticateResult
    {
        public bool Success { get; set; }
        public string Token { get; set; }
        public string Permissions { get; set; }
        public MetaData MetaData { get; set; }
        public bool IsPrivacyPolicyAccepted { get; set; }
    }

    public class MetaData
    {
        public string Affiliation { get; set; }
    }

    public class VerifyTokenRequest
    {
        public string AuthenticationToken { get; set; }
    }
}
