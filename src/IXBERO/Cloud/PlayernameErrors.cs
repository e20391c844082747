namespace IXBERO.Cloud
{
    /// <summary>
    /// The numbered members are the server's error codes, cast straight to this type.
    /// </summary>
    public enum PlayernameErrors
    {
        GeneralError,
        NoInternet,
        LostValidRefreshToken,
        WrongPassword = 401,
        UnknownPlayername = 402,
        PlayernameTaken = 410,
        InvalidPlayername = 411
    }
}
