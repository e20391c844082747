// Stands in for the game's cloud server: its stored state (installs, players, tokens, friends, messages, score records), kept in one JSON file.
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CloudServer;

public class Install
{
    public string Uuid, SecretHash, Salt, GameId, DeviceVendorId, AccountUuid;
    public JsonNode DeviceInfo;
}

public class Account
{
    public string Uuid, Username, Email, PasswordHash, Salt, Role = "player";
    public bool AweberSubscription;
    public List<string> Friends = new(), Requests = new(), Blocked = new();
    public JsonObject Data = new();
}

public class Token
{
    public string Subject, Resource, Install;
    public bool Player;
    public DateTime Expires;
}

public class Msg
{
    public string Uuid, Type, From, FromInstall, To;
    public JsonObject Data;
    public int Version;
    public bool Read;
    public DateTime CreatedAt;
}

public class Record
{
    public string Sagid, Sauid, Username, GameUuid, CountryCode, Signature, Data;
    public int PrimaryScore, SecondaryScore, TertiaryScore, QuaternaryScore, Votes;
    public bool IsCheater, IslandReady;
    public DateTime CreatedAt;
}

public class State
{
    public Dictionary<string, Install> Installs = new();
    public Dictionary<string, Account> Accounts = new();
    public Dictionary<string, Token> Tokens = new();
    public Dictionary<string, string> RefreshTokens = new();
    public List<Msg> Messages = new();
    public Dictionary<string, Dictionary<string, Record>> Boards = new();

    private static readonly JsonSerializerOptions Options = new() { IncludeFields = true };
    private string _path;

    public static State Load(string path)
    {
        var state = File.Exists(path) ? JsonSerializer.Deserialize<State>(File.ReadAllText(path), Options) : new State();
        state._path = path;
        return state;
    }

    public void Save()
    {
        foreach (var expired in Tokens.Where(t => t.Value.Expires <= DateTime.UtcNow).Select(t => t.Key).ToList())
        {
            Tokens.Remove(expired);
        }
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
        File.WriteAllText(_path + ".tmp", JsonSerializer.Serialize(this, Options));
        File.Move(_path + ".tmp", _path, true);
    }

    public Account AccountByName(string name)
    {
        return Accounts.Values.FirstOrDefault(a => string.Equals(a.Username, name, StringComparison.OrdinalIgnoreCase));
    }

    public static string NewId()
    {
        return Guid.NewGuid().ToString();
    }

    public static string NewSecret()
    {
        return Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
    }

    public static string Hash(string secret, string salt)
    {
        return Convert.ToBase64String(Rfc2898DeriveBytes.Pbkdf2(secret ?? "", Convert.FromBase64String(salt), 10000, HashAlgorithmName.SHA256, 32));
    }

    public static string NewSalt()
    {
        return Convert.ToBase64String(RandomNumberGenerator.GetBytes(16));
    }
}
