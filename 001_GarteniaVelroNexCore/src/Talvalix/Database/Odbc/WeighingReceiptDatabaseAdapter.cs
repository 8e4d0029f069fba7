/*
 * Binds the adapter base to the WeighingReceipt type from the disposal verification models and
 * forwards the connection.
 */
using System.Data;
using Gartenia.ESales.ApiConnector.Models.DisposalVerification;

namespace Gartenia.VelroNex.Core.Talvalix.Database.Odbc;

public class WeighingReceiptDatabaseAdapter : DatabaseAdapter<WeighingReceipt>
{
    public WeighingReceiptDatabaseAdapter(IDbConnection connection) : base(connection)
    {
    }
}
