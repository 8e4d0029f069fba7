/*
 * Binds the adapter base to the aliased Order type and forwards the connection.
 */
using System.Data;
using Order = Gartenia.ESales.ApiConnector.Models.Order.Order;

namespace Gartenia.VelroNex.Core.Talvalix.Database.Odbc;

public class OrderDatabaseAdapter : DatabaseAdapter<Order>
{
    public OrderDatabaseAdapter(IDbConnection connection) : base(connection)
    {
    }
}
