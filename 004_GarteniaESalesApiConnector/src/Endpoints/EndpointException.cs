/*
 * Base exception the endpoint helpers throw for request and parsing failures.
 */
using System;

namespace Gartenia.ESales.ApiConnector.Endpoints;

public class EndpointException: Exception
{
    public EndpointException(string message) : base(message) { }
}
