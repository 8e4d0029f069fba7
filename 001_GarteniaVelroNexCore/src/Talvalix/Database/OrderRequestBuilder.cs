/*
 * Builds a minimal Order from one row that holds only the external order id and the delivery-note
 * number. Fields lists exactly the two columns that Build reads.
 */
using System.Data;
using Gartenia.VelroNex.Core.Talvalix.Api;
using Gartenia.ESales.ApiConnector.Models.Order;

namespace Gartenia.VelroNex.Core.Talvalix.Database;

public class OrderRequestBuilder : ResultBuilder<Order>, IResultBuilder<Order>
{
    private readonly List<string> fields = new()
    {
        "OrderIds.ExtId",
        "ConVgExt.LfsNr"
    };

    public override List<string> Fields() => fields;

    public Order Build(IDataReader reader) => new()
    {
        Id = GetStringAsInt(reader, "OrderIds.ExtId"),
        ErpId = GetString(reader, "ConVgExt.LfsNr")
    };
}
