using System;

namespace IXBERO.Cloud
{
    /// <summary>
    /// An exception object indicating an error processing a request.
    /// </summary>
    public class QuanoTroException : Exception
    {
        private int _errorCode;
        /// <summary>
        /// QuanoTro generated error code.
        /// </summary>
        /// <returns><c>int</c>int representing the error code</returns>
        public int ErrorCode
        {
            get { return _errorCode; }
            // Private setters fix both codes once the exception is constructed.
            private set { _errorCode = value; }
        }

        private int _httpCode;
        /// <summary>
        /// Standard HTTP response code (http://en.wikipedia.org/wiki/List_of_HTTP_status_codes)
        /// </summary>
        /// <returns><c>int</c>int representing the http response status code</returns>
        public int HttpCode
        {
            get { return _httpCode; }
            private set { _httpCode = value; }
        }

        public QuanoTroException(string message, int httpCode, int errorCode) : base(message)
        {
            HttpCode = httpCode;
            ErrorCode = errorCode;
        }

        /// <summary>
        /// With this constructor and the next, HttpCode and ErrorCode stay 0.
        /// </summary>
        public QuanoTroException(string message) : base(message) {}

        public QuanoTroException(string message, Exception inner) : base(message, inner) {}
    }
}
