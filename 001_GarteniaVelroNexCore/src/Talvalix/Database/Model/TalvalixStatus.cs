/*
 * Translates single-letter order status codes to and from the portal's StatusCode. Eight letters
 * are accepted inbound and seven values outbound; anything else throws a TalvalixException, so
 * these two switches decide which statuses can pass between the systems.
 */
using Gartenia.ESales.ApiConnector;
using Gartenia.ESales.ApiConnector.Models.Order;

namespace Gartenia.VelroNex.Core.Talvalix.Database.Model;

public class TalvalixStatus
{
    public enum CVgStatus
    {
        [StringValue("F")]
        F,
        [StringValue("G")]
        G,
        [StringValue("D")]
        D,
        [StringValue("E")]
        E,
        [StringValue("A")]
        A,
        [StringValue("B")]
        B,
        [StringValue("I")]
        I,
        [StringValue("S")]
        S
    }

    /// <summary>
    /// Example: "G" gives Accepted and "I" gives Reopened. Null, lowercase or unknown letters leave
    /// statusCode null and throw. Numeric strings parse by position, so "0" gives Executed.
    /// </summary>
    public static StatusCode ToESalesStatusCode(string code)
    {
        CVgStatus? statusCode = null;
        if(Enum.TryParse(code, out CVgStatus parsedStatus))
        {
            statusCode = parsedStatus;
        }

        // Unknown or missing status codes throw a TalvalixException.
        return statusCode switch
        {
            CVgStatus.F => StatusCode.Executed,
            CVgStatus.G => StatusCode.Accepted,
            CVgStatus.D => StatusCode.Declined,
            CVgStatus.E => StatusCode.Deleted,
            CVgStatus.A => StatusCode.Request,
            CVgStatus.B => StatusCode.Rejected,
            CVgStatus.I => StatusCode.Reopened,
            CVgStatus.S => StatusCode.Canceled,
            _ => throw new TalvalixException($"Der Auftragsstatus mit dem Kürzel '{code}' wird vom Portal nicht unterstützt"),
        };
    }

    /// <summary>
    /// Returns the member name; for example, Canceled gives "S". Reopened has no arm here and, like
    /// any unlisted value, reaches the throw, so it converts inbound but not outbound.
    /// </summary>
    public static string FromESalesStatusCode(StatusCode code)
    {
        return code switch
        {
            StatusCode.Executed => CVgStatus.F.ToString(),
            StatusCode.Accepted => CVgStatus.G.ToString(),
            StatusCode.Declined => CVgStatus.D.ToString(),
            StatusCode.Deleted => CVgStatus.E.ToString(),
            StatusCode.Request => CVgStatus.A.ToString(),
            StatusCode.Rejected => CVgStatus.B.ToString(),
            StatusCode.Canceled => CVgStatus.S.ToString(),
            _ => throw new TalvalixException($"Der Auftragsstatus '{code}' wird von Talvalix nicht unterstützt"),
        };
    }
}
