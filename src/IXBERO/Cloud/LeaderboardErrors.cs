/*
 * Two failure kinds: a general error or no internet.
 */
namespace IXBERO.Cloud
{
    public enum LeaderboardErrors
    {
        GeneralError,
        NoInternet
    }
}
