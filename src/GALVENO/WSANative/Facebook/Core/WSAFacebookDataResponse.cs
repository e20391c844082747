/*
 * Serializable holder pairing a response's data with its paging value, both typed as object.
 */
namespace GALVENO.WSANative.Facebook.Core
{
    [System.Serializable]
    public class WSAFacebookDataResponse
    {
        public object data;
        public object paging;
    }
}
