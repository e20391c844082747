namespace IXBERO.Cloud
{
    /// <summary>
    /// Why a cloud call failed. Status and ErrorCode come from the server's {code, message, error}
    /// answer; NoInternet means no answer came, ServerError an answer that could not be read.
    /// </summary>
    public class ApiError
    {
        public long Status { get; set; }
        public string Error { get; set; }
        public int ErrorCode { get; set; }
        public bool ServerError { get; set; }
        public bool NoInternet { get; set; }
    }
}
