/*
 * The error values of IMessageController's requests, including a concurrency error.
 */
namespace IXBERO.Cloud
{
    public enum MessageErrors
    {
        GeneralError,
        NoInternet,
        PlayernamesNotLoggedIn,
        ConcurrencyError
    }
}
