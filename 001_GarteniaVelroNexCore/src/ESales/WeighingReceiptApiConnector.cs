/*
 * Creates, reads, lists and deletes weighing receipts through the disposal verification part of
 * the given eSales API client. Each call passes its response to HandleReponseMessages before
 * reading the receipt or receipts from it. Receipts cannot be changed here: Update always throws
 * NotSupportedException and is excluded from coverage.
 */
using System.Diagnostics.CodeAnalysis;
using Gartenia.VelroNex.Core.ESales.Api;
using Gartenia.ESales.ApiConnector;
using Gartenia.ESales.ApiConnector.Endpoints;
using Gartenia.ESales.ApiConnector.Models.DisposalVerification;

namespace Gartenia.VelroNex.Core.ESales;

public class WeighingReceiptApiConnector(GarteniaESalesApiConnector eSalesApiConnector)
    : ApiConnector(eSalesApiConnector), IWeighingReceiptApiConnector
{
    public async Task<WeighingReceipt> Create(WeighingReceipt weighingReceipt)
    {
        var response = await this.eSalesApiConnector.DisposalVerification.CreateWeighingReceipt(weighingReceipt);
        HandleReponseMessages(response);

        return response.Result.WeighingReceipt;
    }

    public async Task<WeighingReceipt> Get(int id)
    {
        var response = await this.eSalesApiConnector.DisposalVerification.GetWeighingReceiptById(id);
        HandleReponseMessages(response);

        return response.Result.WeighingReceipt;
    }

    public async Task<List<WeighingReceipt>> GetAll(string? filter = null)
    {
        // The filter is handed to GetAllWeighingReceipts unchanged, null included.
        var response = await this.eSalesApiConnector.DisposalVerification.GetAllWeighingReceipts(filter);
        HandleReponseMessages(response);

        return response.Result.WeighingReceipts;
    }

    public async Task Delete(WeighingReceipt weighingReceipt)
    {
        // Id!.Value throws InvalidOperationException for a receipt without an id, before any
        // request is sent.
        var response = await this.eSalesApiConnector.DisposalVerification.DeleteWeighingReceiptById(weighingReceipt.Id!.Value);
        HandleReponseMessages(response);
    }

    [ExcludeFromCodeCoverage]
    public Task<WeighingReceipt> Update(WeighingReceipt weighingReceipt)
    {
        throw new NotSupportedException();
    }
}
