// Stands in for the game's cloud server: the messages service (player inboxes, sending, versioned updates).
using System.Text.Json.Nodes;

namespace CloudServer;

public static class Messages
{
    public const int ConcurrencyError = 807;

    public static void Map(WebApplication app)
    {
        app.MapGet("/messages/inbox/{installUuid}/player/{playerUuid}", (HttpRequest request, string playerUuid) => Inbox(request, playerUuid, null));
        app.MapGet("/messages/inbox/{installUuid}/player/{playerUuid}/tag/{tag}", (HttpRequest request, string playerUuid, string tag) => Inbox(request, playerUuid, tag));

        app.MapPost("/messages/send", async (HttpRequest request) =>
        {
            var token = Api.Auth(request, "messages");
            var body = await Api.Body(request);
            var from = Api.Str(body, "fromAccountUuid") ?? token.Subject;
            Api.Owner(token, from);
            var to = Api.Str(body, "toAccountUuid", true);
            if (!Api.State.Accounts.ContainsKey(to))
            {
                throw new ApiException(404, 404, "no player " + to);
            }
            var message = new Msg
            {
                Uuid = State.NewId(), Type = Api.Str(body, "messageType") ?? "", From = from, FromInstall = Api.Str(body, "fromInstallUuid") ?? token.Install ?? "", To = to,
                Data = Data(body), Version = 1, CreatedAt = DateTime.UtcNow,
            };
            Api.State.Messages.Add(message);
            return Api.Ok(Json(message));
        });

        app.MapPost("/messages/read/{installUuid}/player/{playerUuid}", async (HttpRequest request, string playerUuid) =>
        {
            Api.Owner(Api.Auth(request, "messages"), playerUuid);
            var message = Find(Api.Str(await Api.Body(request), "messageUuid", true), playerUuid);
            message.Read = true;
            return Api.Ok(Json(message));
        });

        app.MapGet("/messages/player/{playerUuid}/install/{installUuid}/message/{messageUuid}", (HttpRequest request, string playerUuid, string messageUuid) =>
        {
            Api.Owner(Api.Auth(request, "messages"), playerUuid);
            return Api.Ok(Json(Find(messageUuid, playerUuid)));
        });

        app.MapPost("/messages/player/{playerUuid}/install/{installUuid}/message/{messageUuid}", async (HttpRequest request, string playerUuid, string messageUuid) =>
        {
            Api.Owner(Api.Auth(request, "messages"), playerUuid);
            var body = await Api.Body(request);
            var message = Find(messageUuid, playerUuid);
            var version = Api.Int(body, "version", -1);
            if (version != message.Version)
            {
                throw new ApiException(409, ConcurrencyError, "message " + messageUuid + " is at version " + message.Version + ", not " + version);
            }
            message.Data = Data(body);
            message.Version++;
            return Api.Ok(Json(message));
        });
    }

    private static IResult Inbox(HttpRequest request, string playerUuid, string tag)
    {
        Api.Owner(Api.Auth(request, "messages"), playerUuid);
        var messages = Api.State.Messages.Where(m => m.To == playerUuid && !m.Read && (tag == null || m.Type == tag));
        return Api.Ok(new JsonObject { ["playerMessages"] = new JsonArray(messages.Select(m => (JsonNode)Json(m)).ToArray()) });
    }

    /// <summary>
    /// A message is visible to its recipient and its sender.
    /// </summary>
    private static Msg Find(string messageUuid, string playerUuid)
    {
        return Api.State.Messages.FirstOrDefault(m => m.Uuid == messageUuid && (m.To == playerUuid || m.From == playerUuid))
            ?? throw new ApiException(404, 404, "no message " + messageUuid + " for player " + playerUuid);
    }

    private static JsonObject Data(JsonObject body)
    {
        return Api.Obj(body, "data") ?? throw new ApiException(400, 400, "data must be a JSON object");
    }

    private static JsonObject Json(Msg message)
    {
        return new JsonObject
        {
            ["messageUuid"] = message.Uuid, ["messageType"] = message.Type, ["data"] = message.Data.DeepClone(), ["fromAccountUuid"] = message.From,
            ["fromInstallUuid"] = message.FromInstall, ["toAccountUuid"] = message.To, ["version"] = message.Version, ["createdAt"] = message.CreatedAt.ToString("o"),
        };
    }
}
