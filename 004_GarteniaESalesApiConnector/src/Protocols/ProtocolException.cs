/*
 * Exception for replies that do not fit the expected protocol, with a factory for failed
 * order-position conversions.
 */
using System;
using Gartenia.ESales.ApiConnector.Protocols.Json.Order;

namespace Gartenia.ESales.ApiConnector.Protocols;

public class ProtocolException : Exception
{
    public ProtocolException(string message) : base(message) {}

    /// <summary>
    /// The message names the position type by its StringValue text, which is empty when the member
    /// has no attribute.
    /// </summary>
    internal static ProtocolException ForInvalidResponseOrderPositionConversion(OrderPositionType type, Type targetType)
    {
        return new ProtocolException(
            $"Attempted to convert Response Order Position of type '{type.GetStringValue()}' to {targetType.Name}"
        );
    }
}
