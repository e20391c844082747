// Stands in for the game's cloud server: the friends service (shared player info, invites, friends, blocks).
using System.Text.Json.Nodes;

namespace CloudServer;

public static class Friends
{
    public static void Map(WebApplication app)
    {
        app.MapPost("/friends/{uuid}", async (HttpRequest request, string uuid) =>
        {
            var me = Me(request, uuid);
            var data = Api.Obj(await Api.Body(request), "data") ?? throw new ApiException(400, 400, "data must be a JSON object");
            foreach (var pair in data.ToList())
            {
                data.Remove(pair.Key);
                me.Data[pair.Key] = pair.Value;
            }
            return Api.Ok(Json(me));
        });

        app.MapGet("/friends/{uuid}", (HttpRequest request, string uuid) => Api.Ok(List("friends", Me(request, uuid).Friends)));
        app.MapGet("/friends/{uuid}/requests", (HttpRequest request, string uuid) => Api.Ok(List("requests", Me(request, uuid).Requests)));

        app.MapPost("/friends/{uuid}/invite", async (HttpRequest request, string uuid) =>
        {
            var (me, other) = await Pair(request, uuid);
            if (other == me)
            {
                throw new ApiException(400, 400, "a player cannot invite himself");
            }
            if (me.Requests.Contains(other.Uuid))
            {
                MakeFriends(me, other);
            }
            else if (!me.Friends.Contains(other.Uuid) && !other.Blocked.Contains(me.Uuid) && !other.Requests.Contains(me.Uuid))
            {
                other.Requests.Add(me.Uuid);
            }
            return Api.Ok(Json(other, false));
        });

        app.MapPost("/friends/{uuid}/accept", async (HttpRequest request, string uuid) =>
        {
            var (me, other) = await Pair(request, uuid);
            if (!me.Requests.Contains(other.Uuid))
            {
                throw new ApiException(404, 404, other.Username + " has not invited " + me.Username);
            }
            MakeFriends(me, other);
            return Api.Ok(Json(other));
        });

        app.MapPost("/friends/{uuid}/block", async (HttpRequest request, string uuid) =>
        {
            var (me, other) = await Pair(request, uuid);
            Unlink(me, other);
            if (!me.Blocked.Contains(other.Uuid))
            {
                me.Blocked.Add(other.Uuid);
            }
            return Api.Ok(Json(other, false));
        });

        app.MapPost("/friends/{uuid}/unblock", async (HttpRequest request, string uuid) =>
        {
            var (me, other) = await Pair(request, uuid);
            me.Blocked.Remove(other.Uuid);
            return Api.Ok(Json(other, false));
        });

        app.MapPost("/friends/{uuid}/clear", async (HttpRequest request, string uuid) =>
        {
            var (me, other) = await Pair(request, uuid);
            other.Requests.Remove(me.Uuid);
            return Api.Ok(Json(other, false));
        });

        app.MapGet("/friends/{uuid}/requests/delete", (HttpRequest request, string uuid) =>
        {
            var me = Me(request, uuid);
            var invited = Invited(me).ToList();
            foreach (var other in invited)
            {
                other.Requests.Remove(me.Uuid);
            }
            Api.State.Save();
            return Api.Ok(List("cleared", invited.Select(a => a.Uuid)));
        });
    }

    private static Account Me(HttpRequest request, string uuid)
    {
        Api.Owner(Api.Auth(request, "friends"), uuid);
        return Api.State.Accounts.TryGetValue(uuid, out var me) ? me : throw new ApiException(404, 404, "no player " + uuid);
    }

    private static async Task<(Account, Account)> Pair(HttpRequest request, string uuid)
    {
        var me = Me(request, uuid);
        return (me, Api.Player(Api.Str(await Api.Body(request), "friendName", true)));
    }

    private static IEnumerable<Account> Invited(Account me)
    {
        return Api.State.Accounts.Values.Where(a => a.Requests.Contains(me.Uuid));
    }

    private static void MakeFriends(Account me, Account other)
    {
        Unlink(me, other);
        me.Friends.Add(other.Uuid);
        other.Friends.Add(me.Uuid);
    }

    private static void Unlink(Account me, Account other)
    {
        me.Friends.Remove(other.Uuid);
        other.Friends.Remove(me.Uuid);
        me.Requests.Remove(other.Uuid);
        other.Requests.Remove(me.Uuid);
    }

    private static JsonObject Json(Account account, bool withData = true)
    {
        var json = new JsonObject { ["accountUuid"] = account.Uuid, ["playerName"] = account.Username };
        if (withData)
        {
            json["data"] = account.Data.DeepClone();
        }
        return json;
    }

    private static JsonObject List(string name, IEnumerable<string> uuids)
    {
        return new JsonObject { [name] = new JsonArray(uuids.Where(Api.State.Accounts.ContainsKey).Select(u => (JsonNode)Json(Api.State.Accounts[u])).ToArray()) };
    }
}
