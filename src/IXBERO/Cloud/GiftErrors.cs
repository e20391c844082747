/*
 * Failure kinds reported by gift operations, from network errors to claim limits.
 */
namespace IXBERO.Cloud
{
    public enum GiftErrors
    {
        GeneralError,
        NoInternet,
        PlayernamesNotLoggedIn,
        ConcurrencyError,
        MaxReached,
        AlreadyClaimed
    }
}
