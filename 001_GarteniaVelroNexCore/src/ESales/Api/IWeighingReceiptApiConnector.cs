using Gartenia.ESales.ApiConnector.Models.DisposalVerification;

namespace Gartenia.VelroNex.Core.ESales.Api;

/// <summary>
/// Portal connector for weighing receipts; it adds nothing to IApiConnector.
/// </summary>
public interface IWeighingReceiptApiConnector : IApiConnector<WeighingReceipt>
{
}
