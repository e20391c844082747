/*
 * Exposes install and player identifiers, login state, and a player access token request per
 * resource name.
 */
namespace IXBERO.Cloud
{
    public interface IPlayernameController
    {
        string InstallUuid { get; }
        string PlayerUuid { get; }
        string PlayerName { get; }
        bool IsPlayerLoggedIn { get; }

        CloudRequest<IAccessToken, PlayernameErrors?> RequestPlayerAccessToken(string resourceName);
    }
}
