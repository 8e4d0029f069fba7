/*
 * Reads the text given in a StringValueAttribute on an enum member, or returns null when the
 * member has none.
 */
using System;

namespace Gartenia.ESales.ApiConnector;

public static class EnumExtensions
{
    public static string? GetStringValue(this Enum value)
    {
        // Looking up the field by ToString fails for combined flag values or undefined numbers,
        // because no field has that name.
        var fi = value.GetType().GetField(value.ToString())!;

        var attributes = (StringValueAttribute[]?) fi.GetCustomAttributes(typeof(StringValueAttribute), false);

        return attributes?.Length > 0 ? attributes[0].StringValue : null;
    }
}
