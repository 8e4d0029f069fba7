/*
 * Sends a fire-and-forget GET for velronex-health-ping to the host of the configured ApiBaseUrl.
 */
using Gartenia.VelroNex.Core.Config.Api;
using Gartenia.VelroNex.Core.ESales;
using Gartenia.Util.Servicing;

namespace Gartenia.VelroNex.WorkerService.Reporting;

public class HealthPingSender
{
    public static void SendHealthAndVersionPing(IConfigGetter configGetter)
    {
        var baseUri = GetESalesBaseUriFromConfiguredApiUrl(configGetter);
        if (null != baseUri)
        {
            var httpClientFactory = ServiceResolver.ResolveRequired<ESalesHttpClientFactory>();
            var client = httpClientFactory.CreateClient(baseUri);
            _ = client.GetAsync("velronex-health-ping"); // kein await, läuft asynchron ohne Abbruch des Service-Starts
        }
    }

    private static Uri? GetESalesBaseUriFromConfiguredApiUrl(IConfigGetter configGetter)
    {
        Uri? baseUri = null;
        // A missing or empty ApiBaseUrl yields no base URI, and then no ping is sent.
        var apiBaseUrl = configGetter.GetConfigValue<string>("ApiBaseUrl") ?? "";
        if (apiBaseUrl != "")
        {
            var configuredUri = new Uri(apiBaseUrl);
            // Keeps only scheme, host and port, so a URL with a path such as /api/v1 is cut back
            // to its authority.
            baseUri = new Uri(configuredUri.GetLeftPart(UriPartial.Authority));
        }

        return baseUri;
    }
}
