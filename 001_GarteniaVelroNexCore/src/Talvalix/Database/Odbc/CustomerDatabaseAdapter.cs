/*
 * Binds the adapter base to the portal Customer type, using an alias, and forwards the connection.
 */
using System.Data;
using ESalesCustomer = Gartenia.ESales.ApiConnector.Models.Customer.Customer;

namespace Gartenia.VelroNex.Core.Talvalix.Database.Odbc;

public class CustomerDatabaseAdapter : DatabaseAdapter<ESalesCustomer>
{
    public CustomerDatabaseAdapter(IDbConnection connection) : base(connection)
    {
    }
}
