using System;
using System.Net.Http;
using System.Threading.Tasks;
using Gartenia.ESales.ApiConnector.Models.DisposalVerification;
using Gartenia.ESales.ApiConnector.Protocols;
using Gartenia.ESales.ApiConnector.Protocols.DisposalVerificationApi;
using Gartenia.ESales.ApiConnector.Protocols.Json;
using Newtonsoft.Json;

namespace Gartenia.ESales.ApiConnector.Endpoints;

/// <summary>
/// Weighing receipt endpoint: parse failures become WeighingReceiptException, status faults keep
/// their own types.
/// </summary>
public class DisposalVerificationApi: Endpoint
{
    private readonly ESalesApiConnector connector;

    public DisposalVerificationApi(ESalesApiConnector connector)
    {
        this.connector = connector;
    }

    /// <summary>
    /// Creates a 'WeighingReceipt' using the given information.
    /// </summary>
    /// <param name="weighingReceipt">The weighingReceipt instance, containing a valid set of disposal values</param>
    /// <returns>A WeighingReceiptResponse instance, containing the created Weighing Receipt data and/or error information.</returns>
    /// <exception cref="RecoverableEndpointException">If the Gartenia server was not reachable.</exception>
    /// <exception cref="InternalServerErrorException">If the Gartenia server returned an response with the 'InternalServerError' status code.</exception>
    /// <exception cref="ServiceUnavailableException">If the Gartenia server returned an response with the 'ServiceUnavailable' status code.</exception>
    /// <exception cref="WeighingReceiptException">If the response from the Gartenia server denied / indicates that the request (or the application) was not processed successfully. (HTTP-500)</exception>
    public async Task<WeighingReceiptResponse> CreateWeighingReceipt(WeighingReceipt weighingReceipt)
    {
        // Nulls are omitted, so only the disposal values that are set are posted.
        var content = JsonConvert.SerializeObject(weighingReceipt, JsonSerializationBehavior.ExcludeAllNullValues);

        return await PerformExceptionHandledConnectorOperation(async () =>
        {
            var response = await connector.PostAsync("weighing-receipt", content);
            return await SingleWeighingReceiptFromResponse(response);
        });
    }

    /// <summary>
    /// Retrieves all avaliable Weighing-Receipts, optionally filtered.
    /// </summary>
    /// <param name="filter">SQL condition</param>
    /// <param name="limit">Maximum amount of items in response</param>
    /// <param name="offset">Amount of items to skip</param>
    /// <returns>An instance of the 'WeighingReceiptCollectionResponse', containing a list of 'WeighingReceipt's and the total count of these items.</returns>
    /// <exception cref="RecoverableEndpointException">If the Gartenia server was not reachable.</exception>
    /// <exception cref="InternalServerErrorException">If the Gartenia server returned an response with the 'InternalServerError' status code.</exception>
    /// <exception cref="ServiceUnavailableException">If the Gartenia server returned an response with the 'ServiceUnavailable' status code.</exception>
    /// <exception cref="WeighingReceiptException">If the response from the Gartenia server denied / indicates that the request (or the application) was not processed successfully. (HTTP-500)</exception>
    public async Task<WeighingReceiptCollectionResponse> GetAllWeighingReceipts(string filter=null, int? limit=null, int? offset=null)
    {
        var parameterString = BuildFilterLimitOffsetString(filter, limit, offset);
        var requestString = "weighing-receipts";
        // Without filter, limit or offset the bare "weighing-receipts" path is requested.
        if (parameterString != null) requestString += $"?{parameterString}";

        return await PerformExceptionHandledConnectorOperation(async () =>
        {
            var response = await connector.GetAsync(requestString);
            return await WeighingReceiptCollectionFromResponse(response);
        });
    }

    /// <summary>
    /// Retrieves the weighing receipt of the specified weighing receipt ID.
    /// </summary>
    /// <param name="id">The ID of the Weighing Receipt to retrieve</param>
    /// <returns>An instance of the 'WeighingReceiptResponse', containing a 'WeighingReceipt'.</returns>
    /// <exception cref="RecoverableEndpointException">If the Gartenia server was not reachable.</exception>
    /// <exception cref="InternalServerErrorException">If the Gartenia server returned an response with the 'InternalServerError' status code.</exception>
    /// <exception cref="ServiceUnavailableException">If the Gartenia server returned an response with the 'ServiceUnavailable' status code.</exception>
    /// <exception cref="WeighingReceiptException">If the response from the Gartenia server denied / indicates that the request (or the application) was not processed successfully. (HTTP-500)</exception>
    public async Task<WeighingReceiptResponse> GetWeighingReceiptById(int id)
    {
        return await PerformExceptionHandledConnectorOperation(async () =>
        {
            var response = await connector.GetAsync($"weighing-receipt/{id}");
            return await SingleWeighingReceiptFromResponse(response);
        });
    }

    /// <summary>
    /// Deletes the Weighing-Receipt with the specified ID.
    /// </summary>
    /// <param name="id">The ID of the item to delete.</param>
    /// <returns>An instance of the ApiResponse, indicating the status of the delete operation.</returns>
    /// <exception cref="RecoverableEndpointException">If the Gartenia server was not reachable.</exception>
    /// <exception cref="InternalServerErrorException">If the Gartenia server returned an response with the 'InternalServerError' status code.</exception>
    /// <exception cref="ServiceUnavailableException">If the Gartenia server returned an response with the 'ServiceUnavailable' status code.</exception>
    /// <exception cref="WeighingReceiptException">If the response from the Gartenia server denied / indicates that the request (or the application) was not processed successfully. (HTTP-500)</exception>
    public async Task<ApiResponse> DeleteWeighingReceiptById(int id)
    {
        return await PerformExceptionHandledConnectorOperation(async () =>
        {
            var response = await connector.DeleteAsync($"weighing-receipt/{id}");
            try
            {
                return await GenericApiResponseFromResponse(response);
            }
            catch (Exception ex) when (ex is InternalServerErrorException || ex is ServiceUnavailableException)
            {
                throw;
            }
            catch (EndpointException ex)
            {
                throw new WeighingReceiptException(ex.Message);
            }
        });
    }

    private static async Task<WeighingReceiptResponse> SingleWeighingReceiptFromResponse(HttpResponseMessage response)
    {
        return await ParseResponse<WeighingReceiptResponse>(response);
    }

    private static async Task<WeighingReceiptCollectionResponse> WeighingReceiptCollectionFromResponse(HttpResponseMessage response)
    {
        return await ParseResponse<WeighingReceiptCollectionResponse>(response);
    }

    /// <summary>
    /// Hides the base ParseResponse so every caller in this class gets WeighingReceiptException for
    /// bad bodies.
    /// </summary>
    protected static new async Task<TResponse> ParseResponse<TResponse>(HttpResponseMessage response)
    {
        // The status check comes first so 500 and 503 keep their specific types.
        await ThrowExceptionOnServerError(response);
        try
        {
            return await Endpoint.ParseResponse<TResponse>(response);
        }
        catch (EndpointException ex)
        {
            throw new WeighingReceiptException(ex.Message);
        }
    }
}
