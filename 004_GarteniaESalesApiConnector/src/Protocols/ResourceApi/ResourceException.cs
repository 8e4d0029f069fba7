/*
 * Exception that carries only a message, for resource failures.
 */
using System;

namespace Gartenia.ESales.ApiConnector.Protocols.ResourceApi;

public class ResourceException : Exception
{
    public ResourceException(string message) : base(message) { }
}
