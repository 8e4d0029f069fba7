/*
 * Converts single-letter order-type codes to and from the portal's OrderTypeCode through two
 * switch expressions that hold the same nine pairs. A code outside those pairs throws a
 * TalvalixException in either direction, so adding a type means extending the enum and both
 * switches.
 */
using Gartenia.ESales.ApiConnector;
using Gartenia.ESales.ApiConnector.Models.Catalog;

namespace Gartenia.VelroNex.Core.Talvalix.Database.Model;

public class TalvalixOrderType
{
    /// <summary>
    /// Parsing and ToString both use the member names, which the StringValue attributes repeat, so
    /// renaming a member changes the letter that is read and written.
    /// </summary>
    public enum AArtKz
    {
        [StringValue("S")]
        S,
        [StringValue("H")]
        H,
        [StringValue("W")]
        W,
        [StringValue("L")]
        L,
        [StringValue("U")]
        U,
        [StringValue("T")]
        T,
        [StringValue("I")]
        I,
        [StringValue("O")]
        O,
        [StringValue("X")]
        X
    }

    /// <summary>
    /// Example: "W" gives DisposalOrderSelfSupplier. Null or "w" fail TryParse, leave orderTypeCode
    /// null and reach the throwing arm. A numeric string such as "3" parses by position to L, which
    /// gives DisposalOrderDisplacement.
    /// </summary>
    public static OrderTypeCode ToESalesOrderTypeCode(string code)
    {
        AArtKz? orderTypeCode = null;
        if(Enum.TryParse(code, out AArtKz parsedOrderType))
        {
            orderTypeCode = parsedOrderType;
        }

        // Unlike the bulk-good mapping, any unknown or missing code throws, so every Talvalix order
        // type must be listed here.
        return orderTypeCode switch
        {
            AArtKz.S => OrderTypeCode.DisposalOrderRegular,
            AArtKz.H => OrderTypeCode.DisposalOrderSpecial,
            AArtKz.W => OrderTypeCode.DisposalOrderSelfSupplier,
            AArtKz.L => OrderTypeCode.DisposalOrderDisplacement,
            AArtKz.U => OrderTypeCode.RemovalOrderRegular,
            AArtKz.T => OrderTypeCode.RemovalOrderSpecial,
            AArtKz.I => OrderTypeCode.RemovalOrderDisplacement,
            AArtKz.O => OrderTypeCode.Other,
            AArtKz.X => OrderTypeCode.ContainerExchange,
            _ => throw new TalvalixException($"Die Auftragsart mit dem Kürzel '{code}' wird vom Portal nicht unterstützt"),
        };
    }

    /// <summary>
    /// Returns the member name as text; for example, RemovalOrderSpecial gives "T". Feeding the
    /// result back into ToESalesOrderTypeCode returns the same value for each of the nine listed
    /// codes.
    /// </summary>
    public static string FromESalesOrderTypeCode(OrderTypeCode code)
    {
        return code switch
        {
            OrderTypeCode.DisposalOrderRegular => AArtKz.S.ToString(),
            OrderTypeCode.DisposalOrderSpecial => AArtKz.H.ToString(),
            OrderTypeCode.DisposalOrderSelfSupplier => AArtKz.W.ToString(),
            OrderTypeCode.DisposalOrderDisplacement => AArtKz.L.ToString(),
            OrderTypeCode.RemovalOrderRegular => AArtKz.U.ToString(),
            OrderTypeCode.RemovalOrderSpecial => AArtKz.T.ToString(),
            OrderTypeCode.RemovalOrderDisplacement => AArtKz.I.ToString(),
            OrderTypeCode.Other => AArtKz.O.ToString(),
            OrderTypeCode.ContainerExchange => AArtKz.X.ToString(),
            _ => throw new TalvalixException($"Der Auftragsart-Code '{code}' wird von Talvalix nicht unterstützt"),
        };
    }
}
