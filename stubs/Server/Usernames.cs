// Stands in for the game's cloud server: the usernames service (installs, OAuth logins, player accounts, install links).
using System.Text.Json.Nodes;

namespace CloudServer;

public static class Usernames
{
    private static readonly string[] Resources = { "accounts", "friends", "messages", "leaderboards" };

    public static void Map(WebApplication app)
    {
        app.MapPost("/installs", async (HttpRequest request) =>
        {
            var body = await Api.Body(request);
            var secret = State.NewSecret();
            var install = new Install
            {
                Uuid = State.NewId(), Salt = State.NewSalt(), GameId = Api.Str(body, "gameId") ?? Api.GameId(request),
                DeviceVendorId = Api.Str(body, "deviceVendorId"), DeviceInfo = body["deviceInfo"]?.DeepClone(),
            };
            install.SecretHash = State.Hash(secret, install.Salt);
            Api.State.Installs[install.Uuid] = install;
            return Api.Ok(new JsonObject { ["sagId"] = install.Uuid, ["secret"] = secret, ["gameId"] = install.GameId, ["deviceVendorId"] = install.DeviceVendorId });
        });

        app.MapPost("/login/{resource}", async (HttpRequest request, string resource) =>
        {
            if (!Resources.Contains(resource))
            {
                throw new ApiException(404, 404, "no resource " + resource);
            }
            var body = await Api.Body(request);
            var scope = Api.Str(body, "scope") ?? "read-write";
            var colon = scope.IndexOf(':');
            var token = new Token { Resource = resource, Install = colon < 0 ? null : scope.Substring(colon + 1), Expires = DateTime.UtcNow.AddSeconds(Api.TokenSeconds) };
            string refresh = null;
            switch (Api.Str(body, "grant_type"))
            {
                case "password":
                    var username = Api.Str(body, "username", true);
                    var password = Api.Str(body, "password");
                    if (Api.State.Installs.TryGetValue(username, out var install))
                    {
                        Check(install.SecretHash == State.Hash(password, install.Salt));
                        token.Subject = install.Uuid;
                        token.Install = install.Uuid;
                        break;
                    }
                    var account = Api.State.AccountByName(username) ?? throw new ApiException(404, 402, "unknown player or install " + username);
                    Check(account.PasswordHash == State.Hash(password, account.Salt));
                    token.Subject = account.Uuid;
                    token.Player = true;
                    refresh = State.NewSecret();
                    Api.State.RefreshTokens[refresh] = account.Uuid;
                    break;
                case "refresh_token":
                    refresh = Api.Str(body, "refresh_token", true);
                    Check(Api.State.RefreshTokens.TryGetValue(refresh, out var accountUuid));
                    token.Subject = accountUuid;
                    token.Player = true;
                    break;
                default:
                    throw new ApiException(400, 400, "unsupported grant_type");
            }
            var access = State.NewSecret();
            Api.State.Tokens[access] = token;
            var answer = new JsonObject { ["access_token"] = access, ["token_type"] = "bearer", ["expires_in"] = Api.TokenSeconds, ["scope"] = scope };
            if (refresh != null)
            {
                answer["refresh_token"] = refresh;
            }
            return Api.Ok(answer);
        });

        app.MapPost("/accounts", async (HttpRequest request) =>
        {
            var token = Api.Auth(request, "accounts", false);
            var body = await Api.Body(request);
            var username = Api.Str(body, "username") ?? "";
            var password = Api.Str(body, "password") ?? "";
            if (username.Length < 3 || username.Length > 25 || username.IndexOfAny("{}()[]".ToCharArray()) >= 0 || password.Length < 5)
            {
                throw new ApiException(400, 411, "player name needs 3 to 25 characters without {}()[] and the password at least 5");
            }
            if (Api.State.AccountByName(username) != null)
            {
                throw new ApiException(409, 410, "player name " + username + " is taken");
            }
            var account = new Account
            {
                Uuid = State.NewId(), Username = username, Email = Api.Str(body, "email") ?? "", AweberSubscription = Api.Bool(body, "aweberSubscription"), Salt = State.NewSalt(),
            };
            account.PasswordHash = State.Hash(password, account.Salt);
            Api.State.Accounts[account.Uuid] = account;
            Api.State.Installs[token.Subject].AccountUuid = account.Uuid;
            return Api.Ok(new JsonObject
            {
                ["sauId"] = account.Uuid, ["username"] = account.Username, ["email"] = account.Email, ["aweberSubscription"] = account.AweberSubscription, ["role"] = account.Role,
            });
        });

        app.MapPost("/installs/link/{installUuid}", async (HttpRequest request, string installUuid) =>
        {
            var token = Api.Auth(request, "accounts");
            var body = await Api.Body(request);
            if (!Api.State.Installs.TryGetValue(installUuid, out var install))
            {
                throw new ApiException(404, 404, "no install " + installUuid);
            }
            Check(install.SecretHash == State.Hash(Api.Str(body, "install_secret"), install.Salt));
            install.AccountUuid = token.Subject;
            var account = Api.State.Accounts[token.Subject];
            return Api.Ok(new JsonObject { ["accountUuid"] = account.Uuid, ["playerName"] = account.Username, ["sagId"] = install.Uuid });
        });
    }

    private static void Check(bool credentialsMatch)
    {
        if (!credentialsMatch)
        {
            throw new ApiException(401, 401, "wrong password, secret or refresh token");
        }
    }
}
