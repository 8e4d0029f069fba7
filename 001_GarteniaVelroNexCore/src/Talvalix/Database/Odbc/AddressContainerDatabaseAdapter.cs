/*
 * Binds the adapter base to the resource Container type and forwards the connection to the base
 * constructor.
 */
using System.Data;
using Gartenia.ESales.ApiConnector.Models.Resource;

namespace Gartenia.VelroNex.Core.Talvalix.Database.Odbc;

public class AddressContainerDatabaseAdapter : DatabaseAdapter<Container>
{
    public AddressContainerDatabaseAdapter(IDbConnection connection) : base(connection)
    {
    }
}
