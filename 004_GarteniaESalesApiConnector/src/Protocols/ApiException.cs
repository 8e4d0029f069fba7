/*
 * Exception that carries the HTTP status code together with its message.
 */
using System;
using System.Net;

namespace Gartenia.ESales.ApiConnector.Protocols;

public class ApiException : Exception
{
    public ApiException(HttpStatusCode statusCode, string message) : base(message)
    {
        StatusCode = statusCode;
    }
    
    public HttpStatusCode StatusCode { get; private set; }
}
