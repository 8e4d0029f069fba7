/*
 * Binds the adapter base to the catalog Container type and forwards the connection.
 */
using System.Data;
using Gartenia.ESales.ApiConnector.Models.Catalog;

namespace Gartenia.VelroNex.Core.Talvalix.Database.Odbc;

public class ContainerDatabaseAdapter : DatabaseAdapter<Container>
{
    public ContainerDatabaseAdapter(IDbConnection connection) : base(connection)
    {
    }
}
