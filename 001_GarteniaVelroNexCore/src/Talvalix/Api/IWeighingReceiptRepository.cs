using Gartenia.ESales.ApiConnector.Models.DisposalVerification;

namespace Gartenia.VelroNex.Core.Talvalix.Api;

/// <summary>
/// ERP repository for weighing receipts; it adds nothing to IRepository.
/// </summary>
public interface IWeighingReceiptRepository : IRepository<WeighingReceipt>
{
}
