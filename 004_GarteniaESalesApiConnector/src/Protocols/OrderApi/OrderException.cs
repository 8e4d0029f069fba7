/*
 * Exception that carries only a message, for order failures.
 */
using System;

namespace Gartenia.ESales.ApiConnector.Protocols.OrderApi;

public class OrderException : Exception
{
    public OrderException(string message) : base(message) {}
}
