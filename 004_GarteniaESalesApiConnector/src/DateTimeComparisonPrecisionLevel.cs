namespace Gartenia.ESales.ApiConnector;

/// <summary>
///     Defines how precisly two date time objects will be compared with each other
/// </summary>
public enum DateTimeComparisonPrecisionLevel
{
    /// <summary>
    /// Each value is larger than the one before it, so the numeric order follows increasing
    /// precision.
    /// </summary>
    Years = 4,
    Months = 6,
    Days = 8,
    Hours = 10,
    Minutes = 12,
    Seconds = 14,
    Tenths = 15,
    Hundredths = 16,
    Thousandths = 17,
    TenThousandths = 18,
    HundredThousandths = 19,
    Millionths = 20,
    TenMillionths = 21
}
