/*
 * The text of an access token, together with whether it has expired.
 */
namespace IXBERO.Cloud
{
    public interface IAccessToken
    {
        string Token { get; }
        bool HasExpired { get; }
    }
}
