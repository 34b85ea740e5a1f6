// Stand-in for the results and accounts servers: the minimal API with in-memory accounts, consent and test results.
using System.Collections.Concurrent;
using System.Text.Json;

namespace Backend;

public static class BackendServer
{
    private static readonly JsonSerializerOptions FileOptions = new(JsonSerializerDefaults.Web);

    /// <summary>Builds the app on the given urls (e.g. "http://127.0.0.1:0" picks a free port), reading dataFile (default: data.json beside the assembly).</summary>
    public static WebApplication Create(string urls = "http://127.0.0.1:5080", string? dataFile = null)
    {
        dataFile ??= Path.Combine(AssemblyFolder(), "data.json");
        var data = JsonSerializer.Deserialize<DataFile>(File.ReadAllText(dataFile), FileOptions)
            ?? throw new InvalidOperationException($"Empty data file: {dataFile}");
        var state = new State(data);

        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            ApplicationName = typeof(BackendServer).Assembly.GetName().Name,
        });
        builder.WebHost.UseUrls(urls);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);

        var app = builder.Build();
        MapAccounts(app, state);
        MapResults(app, state);
        return app;
    }

    private static void MapAccounts(WebApplication app, State state)
    {
        app.MapPost("/SELDALIX/UserMgmt/authenticate", (AuthRequest? body) =>
        {
            if (body?.Id is null || !state.Users.TryGetValue(body.Id, out var user) || user.Password != body.Password)
            {
                return Fail("Invalid credentials");
            }

            var token = Guid.NewGuid().ToString("N");
            state.Tokens[token] = user.Email;
            return Results.Ok(AuthResponse(user, token));
        });

        app.MapGet("/SELDALIX/UserMgmt/authenticate/{token}", (string token) =>
            state.UserFor(token) is { } user ? Results.Ok(AuthResponse(user, token)) : Fail("Invalid token"));

        app.MapPut("/SELDALIX/UserMgmt/user/{email}/update", (string email, string? token, UpdateRequest? body) =>
        {
            var user = state.UserFor(token);
            if (user is null || !string.Equals(user.Email, email, StringComparison.OrdinalIgnoreCase))
            {
                return Fail("Invalid token");
            }

            if (body?.IsPrivacyPolicyAccepted is not { } accepted)
            {
                return Results.BadRequest(new { success = false, message = "Missing IsPrivacyPolicyAccepted" });
            }

            user.IsPrivacyPolicyAccepted = accepted;
            return Results.Ok(new { success = true });
        });
    }

    private static void MapResults(WebApplication app, State state)
    {
        app.MapGet("/api/testLocations", () => Results.Ok(state.Locations));

        app.MapPost("/api/testResults", async (HttpRequest request) =>
        {
            var user = state.UserFor(BearerToken(request));
            if (user is null)
            {
                return Fail("Invalid token");
            }

            JsonElement result;
            try
            {
                using var doc = await JsonDocument.ParseAsync(request.Body);
                result = doc.RootElement.Clone();
            }
            catch (JsonException)
            {
                return Results.BadRequest(new { success = false, message = "Invalid JSON" });
            }

            if (result.ValueKind != JsonValueKind.Object)
            {
                return Results.BadRequest(new { success = false, message = "Expected a JSON object" });
            }

            var list = state.Results.GetOrAdd(user.Email, _ => new List<JsonElement>());
            lock (list)
            {
                list.Add(result);
            }

            return Results.Json(result, statusCode: StatusCodes.Status201Created);
        });

        app.MapGet("/api/testResults", (HttpRequest request) =>
        {
            var user = state.UserFor(BearerToken(request));
            if (user is null)
            {
                return Fail("Invalid token");
            }

            var list = state.Results.GetOrAdd(user.Email, _ => new List<JsonElement>());
            lock (list)
            {
                return Results.Ok(list.ToArray());
            }
        });
    }

    private static IResult Fail(string message) =>
        Results.Json(new { success = false, message }, statusCode: StatusCodes.Status401Unauthorized);

    private static object AuthResponse(User user, string token) => new
    {
        success = true,
        token,
        permissions = user.Permissions,
        metaData = new { affiliation = user.Affiliation },
        isPrivacyPolicyAccepted = user.IsPrivacyPolicyAccepted,
    };

    private static string? BearerToken(HttpRequest request)
    {
        var header = request.Headers.Authorization.ToString();
        return header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header["Bearer ".Length..].Trim() : null;
    }

    private static string AssemblyFolder()
    {
        var folder = Path.GetDirectoryName(typeof(BackendServer).Assembly.Location);
        return string.IsNullOrEmpty(folder) ? AppContext.BaseDirectory : folder;
    }

    private sealed class State(DataFile data)
    {
        public ConcurrentDictionary<string, User> Users { get; } = new(
            data.Users.Select(u => KeyValuePair.Create(u.Email, u)), StringComparer.OrdinalIgnoreCase);

        public Location[] Locations { get; } = data.Locations.ToArray();

        public ConcurrentDictionary<string, string> Tokens { get; } = new();

        public ConcurrentDictionary<string, List<JsonElement>> Results { get; } = new(StringComparer.OrdinalIgnoreCase);

        public User? UserFor(string? token) =>
            token is not null && Tokens.TryGetValue(token, out var email) && Users.TryGetValue(email, out var user) ? user : null;
    }

    private sealed record DataFile(List<User> Users, List<Location> Locations);

    private sealed record Location(string Description);

    private sealed record AuthRequest(string? Id, string? Password, string? Product);

    private sealed record UpdateRequest(bool? IsPrivacyPolicyAccepted);

    private sealed class User
    {
        private volatile bool isPrivacyPolicyAccepted;

        public string Email { get; init; } = "";

        public string Password { get; init; } = "";

        public string Affiliation { get; init; } = "";

        public string Permissions { get; init; } = "";

        public bool IsPrivacyPolicyAccepted
        {
            get => isPrivacyPolicyAccepted;
            set => isPrivacyPolicyAccepted = value;
        }
    }
}
