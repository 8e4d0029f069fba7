/*
 * Builds a logged-in e-sales API connector from the configured base URL and API token, using
 * services looked up through ServiceResolver. Get resolves its collaborators, runs the auth check
 * and returns the connector only when the response reports success. Every failure is logged as a
 * critical event under the shared "Jobausführung" topic and then rethrown unchanged, so callers
 * still see the original exception and its stack trace.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Gartenia.VelroNex.Core.Config.Api;
using Gartenia.VelroNex.Core.ESales;
using Gartenia.VelroNex.WorkerService.Exceptions;
using Gartenia.ESales.ApiConnector;
using Gartenia.ESales.ApiConnector.Protocols.AuthenticationApi;
using Gartenia.Util.Events;
using Gartenia.Util.Logging;
using Gartenia.Util.Servicing;

namespace Gartenia.VelroNex.WorkerService;

[ExcludeFromCodeCoverage]
public class AuthenticatedGarteniaESalesApiConnectorProvider : IGarteniaESalesApiConnectorProvider {
    
    public async Task<GarteniaESalesApiConnector> Get() {
        try {
            var configGetter = ServiceResolver.ResolveRequired<IConfigGetter>();
            // Either ResolveRequired call can throw ServiceResolverException, which the first
            // catch handles.
            var authChecker = ServiceResolver.ResolveRequired<GarteniaESalesApiAuthChecker>();   
            var baseUrl = configGetter.GetConfigValue<string>("ApiBaseUrl");
            var apiToken = configGetter.GetConfigValue<string>("ApiToken");
            // The connector comes back through the out parameter, but it is returned only after
            // the awaited response has passed both checks below.
            var response = await authChecker.WithUrl(baseUrl).WithApiToken(apiToken).CheckAuth(out var connector);
            
            if (response == null) {
                throw new LoginFailedException("Received ill-formed response");
            }
            
            if (!response.IsSuccessResponse()) {
                // Uses only the first message's text, if there is one.
                throw new LoginFailedException(response?.Messages.FirstOrDefault()?.Text);
            }
            
            return connector;
        } catch (ServiceResolverException e) {
            LogCriticalErrorWithMessage($"Service-Auflösung fehlgeschlagen. {e.Message}");

            throw;
        } catch (Exception e) when (e is LoginException || e is LoginFailedException) {
            LogCriticalErrorWithMessage($"Anmeldung an der API fehlgeschlagen (1). {e.Message}");

            throw;
        } catch (Exception e) {
            LogCriticalErrorWithMessage($"Unbekannter Fehler. {e.Message}");

            throw;
        }
    }

    /// <summary>
    /// Logging uses ResolveOptional, so when no event dispatcher is registered the message is
    /// dropped and the caller's rethrow still happens.
    /// </summary>
    private static void LogCriticalErrorWithMessage(string message) {
        ServiceResolver.ResolveOptional<IEventDispatcher<LogEvent>>()?.Signal(Log.From(typeof(AuthenticatedGarteniaESalesApiConnectorProvider)).Concerning("Jobausführung").As(LogLevel.Critical).Stating(message).Raise());
    }
}
