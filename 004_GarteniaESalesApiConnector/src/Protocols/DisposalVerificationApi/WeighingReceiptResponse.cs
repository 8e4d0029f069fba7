/*
 * Typed reply envelope for one weighing receipt: JSON "result" maps to
 * WeighingReceiptResponseResult, whose "weighing_receipt" object is read as a WeighingReceipt.
 */
using System.Diagnostics.CodeAnalysis;
using Gartenia.ESales.ApiConnector.Models.DisposalVerification;
using Newtonsoft.Json;

namespace Gartenia.ESales.ApiConnector.Protocols.DisposalVerificationApi;

[ExcludeFromCodeCoverage]
public class WeighingReceiptResponse : ApiResponse
{
    [JsonProperty("result")]
    [return: NotNull]
    public required WeighingReceiptResponseResult Result { get; set; }
}

[ExcludeFromCodeCoverage]
public class WeighingReceiptResponseResult : IApiResponseResult
{
    [JsonProperty("weighing_receipt")]
    [return: NotNull]
    public required WeighingReceipt WeighingReceipt { get; set; }
}
