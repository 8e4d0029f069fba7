/*
 * Typed reply envelope for weighing receipt lists: JSON "result" maps to
 * WeighingReceiptCollectionResponseResult, whose "weighing_receipts" array is read into a list of
 * WeighingReceipt objects.
 */
using System.Diagnostics.CodeAnalysis;
using Gartenia.ESales.ApiConnector.Models.DisposalVerification;
using Newtonsoft.Json;

namespace Gartenia.ESales.ApiConnector.Protocols.DisposalVerificationApi;

[ExcludeFromCodeCoverage]
public class WeighingReceiptCollectionResponse : ApiResponse
{
    [JsonProperty("result")]
    [return: NotNull]
    public required WeighingReceiptCollectionResponseResult Result { get; set; }
}

[ExcludeFromCodeCoverage]
public class WeighingReceiptCollectionResponseResult : IApiResponseResult
{
    [JsonProperty("weighing_receipts")]
    [return: NotNull]
    public required List<WeighingReceipt> WeighingReceipts { get; set; }
}
