/*
 * Binds the adapter base to the catalog Unit type and forwards the connection.
 */
using System.Data;
using Gartenia.ESales.ApiConnector.Models.Catalog;

namespace Gartenia.VelroNex.Core.Talvalix.Database.Odbc;

public class UnitDatabaseAdapter : DatabaseAdapter<Unit>
{
    public UnitDatabaseAdapter(IDbConnection connection) : base(connection)
    {
    }
}
