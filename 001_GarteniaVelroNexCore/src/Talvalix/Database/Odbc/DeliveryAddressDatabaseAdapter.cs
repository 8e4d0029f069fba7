/*
 * Binds the adapter base to the DeliveryAddress type and forwards the connection.
 */
using System.Data;
using Gartenia.ESales.ApiConnector.Models.Address;

namespace Gartenia.VelroNex.Core.Talvalix.Database.Odbc;

public class DeliveryAddressDatabaseAdapter : DatabaseAdapter<DeliveryAddress>
{
    public DeliveryAddressDatabaseAdapter(IDbConnection connection) : base(connection)
    {
    }
}
