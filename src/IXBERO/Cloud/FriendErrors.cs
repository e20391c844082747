/*
 * Failure kinds that a friends-list refresh can report.
 */
namespace IXBERO.Cloud
{
    public enum FriendErrors
    {
        GeneralError,
        NoInternet,
        LostRefreshToken
    }
}
