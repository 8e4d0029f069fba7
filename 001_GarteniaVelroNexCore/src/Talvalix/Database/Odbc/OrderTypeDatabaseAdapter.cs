/*
 * Binds the adapter base to the catalog OrderType type and forwards the connection.
 */
using System.Data;
using Gartenia.ESales.ApiConnector.Models.Catalog;

namespace Gartenia.VelroNex.Core.Talvalix.Database.Odbc;

public class OrderTypeDatabaseAdapter : DatabaseAdapter<OrderType>
{
    public OrderTypeDatabaseAdapter(IDbConnection connection) : base(connection)
    {
    }
}
