/*
 * Answers an API connection test request. It unpacks the URL and token sent in the request and
 * runs an authentication check against them. It then packs a success or failure response with a
 * German message. CheckApiConfig turns a failed or exception-throwing check into a failure
 * ConfigCheckResult instead of letting the exception escape. CheckAuth is virtual, so a subclass
 * can replace the network call.
 */
using System.Diagnostics.CodeAnalysis;
using Gartenia.VelroNex.Core.ESales;
using Gartenia.VelroNex.Protocol.Messages;
using Gartenia.VelroNex.Protocol.Messages.Api;
using Gartenia.VelroNex.Protocol.Messages.Config;
using Gartenia.VelroNex.Protocol.Transport.Packing;
using Gartenia.VelroNex.WorkerService.MessageHandling.Api;
using Gartenia.ESales.ApiConnector.Protocols;
using Gartenia.Util;

namespace Gartenia.VelroNex.WorkerService.MessageHandling.Config;

public class ApiConfigTestRequestHandler: IEnvelopeHandler
{
    private readonly JsonMessagePacker messagePacker = new JsonMessagePacker();

    public bool CanHandleMessage(Envelope envelope)
    {
        return envelope.Contains<ApiConfigTestRequest>();
    }

    /// <summary>
    /// Tests the API connection data given in the request
    /// </summary>
    public EnvelopeHandlingResult Handle(Envelope envelope)
    {
        var configResponse = TestConfigFromRequest(envelope);
        
        var responseMessage = messagePacker.Pack(configResponse);
        var responseEnvelope = Envelope.WithMessage<ApiConfigTestResponse>(responseMessage);
        return new EnvelopeHandlingResult().Containing(responseEnvelope);
    }

    private ApiConfigTestResponse TestConfigFromRequest(Envelope envelope)
    {
        var configResponse = new ApiConfigTestResponse();
        var configTestRequest = messagePacker.UnpackAs<ApiConfigTestRequest>(envelope.Message);

        // Task.Run starts the async check on the thread pool, and .Result waits for it, so Handle
        // can return synchronously. The result is never null here because CheckApiConfig catches
        // every exception.
        var configCheckResult = Task.Run(() => CheckApiConfig(configTestRequest)).Result;

        if (configCheckResult.ResultType == ConfigCheckResultType.Success)
        {
            configResponse.AsSuccess().WithMessage("API-Verbindung erfolgreich getestet");
        }
        else
        {
            // The failure text is the fixed prefix followed by the check's message, such as an
            // exception text or the API's first message.
            configResponse.AsFailure().WithMessage("API-Verbindung konnte nicht hergestellt werden. " +
                    (configCheckResult?.Message ?? "Unbekannter Fehler"));
        }

        return configResponse;
    }

    [ExcludeFromCodeCoverage]
    protected virtual async Task<ApiResponse?> CheckAuth(string url, string apiToken)
    {
        var authChecker = new GarteniaESalesApiAuthChecker();
        // The out value is discarded; only the awaited ApiResponse is returned, and it may be
        // null.
        var response = await authChecker
                .WithUrl(url)
                .WithApiToken(apiToken)
                .CheckAuth(out _);

        return response;
    }

    async private Task<ConfigCheckResult> CheckApiConfig(ApiConfigTestRequest configTestRequest)
    {
        try
        {
            var response = await CheckAuth(configTestRequest.ApiBaseUrl, configTestRequest.ApiToken);

            // Comparing with true treats a null response the same as a non-success response.
            if (response?.IsSuccessResponse() == true)
            {
                return ConfigCheckResult.Success();
            }

            // Takes the text of the first message the API returned; a null response gives the
            // fixed login-failed text. An empty message list makes First throw, and the catch
            // below reports that as a failure with the exception message.
            var errorMessage = response?.Messages.First().Text ?? "Login fehlgeschlagen";

            return ConfigCheckResult.Failure(errorMessage);
        }
        catch (Exception ex)
        {
            // Any exception from the check, such as a connection error, becomes a failure carrying
            // the exception message.
            return ConfigCheckResult.Failure(ex.Message);
        }
    }
}
