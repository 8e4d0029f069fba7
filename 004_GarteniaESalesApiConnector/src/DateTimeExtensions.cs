/*
 * Compares two DateTime values only down to a chosen precision, by formatting both with a
 * shortened sortable digit pattern and comparing the strings.
 */
using System;

namespace Gartenia.ESales.ApiConnector;

public static class DateTimeExtensions
{
    public static int CompareTo(this DateTime current, DateTime other, DateTimeComparisonPrecisionLevel level)
    {
        // The enum's numeric value is the number of pattern characters kept: a value of 8 keeps
        // "yyyyMMdd", so two times on the same day compare as 0.
        var format = "yyyyMMddHHmmssfffffff".Substring(0, (int) level);
        return current.ToString(format).CompareTo(other.ToString(format));
    }
}
