// Stands in for the game's cloud server: the leaderboards service (score records ranked globally and per country, in pages).
using System.Text.Json.Nodes;

namespace CloudServer;

public static class Leaderboards
{
    public const int PageSize = 20;

    public static void Map(WebApplication app)
    {
        app.MapPost("/leaderboards/records", async (HttpRequest request) =>
        {
            var token = Api.Auth(request, "leaderboards");
            var body = await Api.Body(request);
            var game = Api.GameId(request);
            if (string.IsNullOrEmpty(game))
            {
                game = Api.Str(body, "gameUuid") ?? "";
            }
            var sagid = Api.Str(body, "sagid", true);
            if (!Api.State.Boards.TryGetValue(game, out var board))
            {
                board = Api.State.Boards[game] = new Dictionary<string, Record>();
            }
            if (!board.TryGetValue(sagid, out var record))
            {
                record = board[sagid] = new Record { Sagid = sagid, CreatedAt = DateTime.UtcNow };
            }
            record.Sauid = token.Subject;
            record.Username = Api.Str(body, "username") ?? Api.State.Accounts[token.Subject].Username;
            record.GameUuid = Api.Str(body, "gameUuid") ?? game;
            record.CountryCode = Api.Str(body, "countryCode") ?? "";
            record.Signature = Api.Str(body, "signature") ?? "";
            record.Data = Api.Str(body, "data") ?? "";
            record.PrimaryScore = Api.Int(body, "primaryScore");
            record.SecondaryScore = Api.Int(body, "secondaryScore");
            record.TertiaryScore = Api.Int(body, "tertiaryScore");
            record.QuaternaryScore = Api.Int(body, "quaternaryScore");
            record.IsCheater = Api.Bool(body, "isCheater");
            record.IslandReady = Api.Bool(body, "islandReady");
            return Api.Ok(Json(record, Ranked(board.Values)));
        });

        app.MapGet("/leaderboards/{boardName}/{gameId}/{page:int}", (string gameId, int page) => Page(gameId, null, page));
        app.MapGet("/leaderboards/{boardName}/{gameId}/{countryCode}/{page:int}", (string gameId, string countryCode, int page) => Page(gameId, countryCode, page));
    }

    /// <summary>
    /// Highest primary score first, then secondary, tertiary and quaternary; equal scores keep the order they were first posted in.
    /// Records marked as cheaters are left out.
    /// </summary>
    private static List<Record> Ranked(IEnumerable<Record> records)
    {
        return records.Where(r => !r.IsCheater).OrderByDescending(r => r.PrimaryScore).ThenByDescending(r => r.SecondaryScore)
            .ThenByDescending(r => r.TertiaryScore).ThenByDescending(r => r.QuaternaryScore).ThenBy(r => r.CreatedAt).ToList();
    }

    private static IResult Page(string gameId, string countryCode, int page)
    {
        var ranked = Ranked(Api.State.Boards.TryGetValue(gameId, out var board) ? board.Values : Enumerable.Empty<Record>());
        var rows = countryCode == null ? ranked : ranked.Where(r => SameCountry(r, countryCode)).ToList();
        var slice = page < 1 ? Enumerable.Empty<Record>() : rows.Skip((page - 1) * PageSize).Take(PageSize);
        return Api.Ok(new JsonArray(slice.Select(r => (JsonNode)Json(r, ranked)).ToArray()));
    }

    private static bool SameCountry(Record record, string countryCode)
    {
        return string.Equals(record.CountryCode, countryCode, StringComparison.OrdinalIgnoreCase);
    }

    private static JsonObject Json(Record record, List<Record> ranked)
    {
        var rank = ranked.IndexOf(record) + 1;
        var countryRank = record.IsCheater ? 0 : ranked.Where(r => SameCountry(r, record.CountryCode)).ToList().IndexOf(record) + 1;
        return new JsonObject
        {
            ["sagid"] = record.Sagid, ["sauid"] = record.Sauid, ["username"] = record.Username, ["gameUuid"] = record.GameUuid,
            ["countryCode"] = record.CountryCode, ["signature"] = record.Signature, ["data"] = record.Data,
            ["primaryScore"] = record.PrimaryScore, ["secondaryScore"] = record.SecondaryScore, ["tertiaryScore"] = record.TertiaryScore,
            ["quaternaryScore"] = record.QuaternaryScore, ["votes"] = record.Votes, ["islandReady"] = record.IslandReady, ["isCheater"] = record.IsCheater,
            ["gameRank"] = rank > 0 ? rank : -1, ["countryRank"] = countryRank > 0 ? countryRank : -1,
            ["gameRankPage"] = rank > 0 ? (rank - 1) / PageSize + 1 : -1, ["countryRankPage"] = countryRank > 0 ? (countryRank - 1) / PageSize + 1 : -1,
        };
    }
}
