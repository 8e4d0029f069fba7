/*
 * Binds the adapter base to the catalog Product type and forwards the connection.
 */
using System.Data;
using Gartenia.ESales.ApiConnector.Models.Catalog;

namespace Gartenia.VelroNex.Core.Talvalix.Database.Odbc;

public class MaterialDatabaseAdapter : DatabaseAdapter<Product>
{
    public MaterialDatabaseAdapter(IDbConnection connection) : base(connection)
    {
    }
}
