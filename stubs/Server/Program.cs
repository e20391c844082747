// Stands in for the game's cloud server: one loopback host answering the usernames, friends, messages and leaderboards services.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using CloudServer;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.WebHost.UseUrls(builder.Configuration["urls"] ?? "http://127.0.0.1:5080");

var statePath = Environment.GetEnvironmentVariable("CLOUD_SERVER_STATE") ?? Path.Combine(Path.GetTempPath(), "cloud-server", "state.json");
Api.State = State.Load(statePath);

var app = builder.Build();
var gate = new SemaphoreSlim(1);
app.Use(async (context, next) =>
{
    await gate.WaitAsync();
    try
    {
        Api.CheckHost(context.Request);
        await next();
        if (!HttpMethods.IsGet(context.Request.Method))
        {
            Api.State.Save();
        }
    }
    catch (ApiException e)
    {
        await Api.Error(e.Status, e.Code, e.Message).ExecuteAsync(context);
    }
    finally
    {
        gate.Release();
    }
});

Usernames.Map(app);
Friends.Map(app);
Messages.Map(app);
Leaderboards.Map(app);
Promo.Map(app);
app.MapFallback(() => Api.Error(404, 404, "no such call"));

app.Start();
Console.WriteLine("Cloud server stand-in listening on " + string.Join(", ", app.Urls) + ", state in " + statePath);
app.WaitForShutdown();

namespace CloudServer
{
    public class ApiException : Exception
    {
        public int Status, Code;

        public ApiException(int status, int code, string message) : base(message)
        {
            Status = status;
            Code = code;
        }
    }

    public static class Api
    {
        public static State State;
        public const int TokenSeconds = 3600;

        private static readonly Dictionary<string, string> PathServices = new()
        {
            ["installs"] = "usernames", ["login"] = "usernames", ["accounts"] = "usernames", ["friends"] = "friends", ["messages"] = "messages", ["leaderboards"] = "leaderboards",
        };

        /// <summary>
        /// A Host header naming one of the four services only reaches that service's calls.
        /// </summary>
        public static void CheckHost(HttpRequest request)
        {
            var host = request.Host.Host.ToLowerInvariant();
            var first = request.Path.Value.Trim('/').Split('/')[0];
            if (host.EndsWith(".example") && PathServices.ContainsValue(host[..^8]) && PathServices.TryGetValue(first, out var service) && host != service + ".example")
            {
                throw new ApiException(404, 404, request.Host.Host + " has no call " + request.Path);
            }
        }

        public static IResult Error(int status, int code, string message)
        {
            return Results.Json(new JsonObject { ["code"] = status, ["message"] = message, ["error"] = code }, statusCode: status);
        }

        public static IResult Ok(JsonNode body)
        {
            return Results.Text(body.ToJsonString(), "application/json");
        }

        public static async Task<JsonObject> Body(HttpRequest request)
        {
            if (request.HasFormContentType)
            {
                var form = await request.ReadFormAsync();
                var fields = new JsonObject();
                foreach (var field in form)
                {
                    fields[field.Key] = field.Value.ToString();
                }
                return fields;
            }
            var text = await new StreamReader(request.Body).ReadToEndAsync();
            if (string.IsNullOrWhiteSpace(text))
            {
                return new JsonObject();
            }
            try
            {
                return JsonNode.Parse(text) as JsonObject ?? throw new ApiException(400, 400, "body must be a JSON object");
            }
            catch (JsonException)
            {
                throw new ApiException(400, 400, "body is not valid JSON");
            }
        }

        public static string Str(JsonObject body, string key, bool required = false)
        {
            var node = body[key];
            var value = node == null ? null : node.GetValueKind() == JsonValueKind.String ? node.GetValue<string>() : node.ToJsonString();
            if (required && string.IsNullOrEmpty(value))
            {
                throw new ApiException(400, 400, "missing field " + key);
            }
            return value;
        }

        public static int Int(JsonObject body, string key, int fallback = 0)
        {
            return double.TryParse(Str(body, key), NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? (int)value : fallback;
        }

        public static bool Bool(JsonObject body, string key)
        {
            return bool.TryParse(Str(body, key), out var value) && value;
        }

        /// <summary>
        /// A JSON object field, or a form field holding JSON text.
        /// </summary>
        public static JsonObject Obj(JsonObject body, string key)
        {
            var node = body[key];
            if (node is JsonObject obj)
            {
                return (JsonObject)obj.DeepClone();
            }
            try
            {
                return node != null && node.GetValueKind() == JsonValueKind.String ? JsonNode.Parse(node.GetValue<string>()) as JsonObject : null;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public static string GameId(HttpRequest request)
        {
            string id = request.Query["gameId"];
            return string.IsNullOrEmpty(id) ? request.Headers["gameId"].ToString() : id;
        }

        /// <summary>
        /// The access token comes from the access_token query parameter.
        /// </summary>
        public static Token Auth(HttpRequest request, string resource, bool player = true)
        {
            string value = request.Query["access_token"];
            if (string.IsNullOrEmpty(value) || !State.Tokens.TryGetValue(value, out var token) || token.Expires <= DateTime.UtcNow)
            {
                throw new ApiException(401, 403, "missing, unknown or expired access token");
            }
            if (token.Resource != resource || token.Player != player)
            {
                throw new ApiException(403, 403, "access token is not for " + (player ? "a player" : "an install") + " on " + resource);
            }
            return token;
        }

        public static void Owner(Token token, string accountUuid)
        {
            if (token.Subject != accountUuid)
            {
                throw new ApiException(403, 403, "access token does not belong to " + accountUuid);
            }
        }

        public static Account Player(string name)
        {
            return State.AccountByName(name) ?? throw new ApiException(404, 404, "no player named " + name);
        }
    }
}
