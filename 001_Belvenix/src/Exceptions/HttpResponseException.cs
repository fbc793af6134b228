using System;

namespace Belvenix.Exceptions
{
    /// <summary>A reply of the web service that the add-in could not use.</summary>
    public class HttpResponseException : Exception
    {
        public HttpResponseException() { }
        public HttpResponseException(string message) : base(message) { }
    }
}
