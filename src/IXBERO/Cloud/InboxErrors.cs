/*
 * Three failure kinds: a general error, no internet, or not logged in.
 */
namespace IXBERO.Cloud
{
    public enum InboxErrors
    {
        GeneralError,
        NoInternet,
        PlayernamesNotLoggedIn
    }
}
