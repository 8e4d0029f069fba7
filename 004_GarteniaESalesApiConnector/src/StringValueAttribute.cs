/*
 * Attribute that attaches a text value to an enum field, for use in conversions.
 */
using System;

namespace Gartenia.ESales.ApiConnector;

/// <summary>
/// It is allowed on fields only, which includes enum members.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class StringValueAttribute : Attribute
{
    public StringValueAttribute(string value)
    {
        this.StringValue = value;
    }

    public string StringValue { get; protected set; }
}
