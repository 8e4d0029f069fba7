/*
 * Checks a URL and an API token against the eSales authentication endpoint and hands back the
 * connector it built for the check. Callers set both values through the fluent setters, then call
 * CheckAuth. CheckAuth creates a fresh client through the resolved factory, wraps it in a new
 * connector carrying the token, and returns the authentication call's response task.
 */
using System.Diagnostics.CodeAnalysis;

using Gartenia.Util.Servicing;
using Gartenia.ESales.ApiConnector;
using Gartenia.ESales.ApiConnector.Protocols;

namespace Gartenia.VelroNex.Core.ESales
{
    /// <summary>
    /// Provides the service that checks the authentication against the Gartenia API.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class GarteniaESalesApiAuthChecker
    { /* GarteniaESalesApiAuthChecker */
        #region InteractionProvider
        
            /// <summary>
            /// Fluent setter; WithUrl must run before CheckAuth, because the stored string becomes
            /// the client's base address there.
            /// </summary>
            public virtual GarteniaESalesApiAuthChecker WithUrl(string url)
            { /* WithUrl */
                this.url = url;
                return this;
            } /* WithUrl */

            public virtual GarteniaESalesApiAuthChecker WithApiToken(string apiToken)
            { /* WithApiToken */
                this.apiToken = apiToken;
                return this;
            } /* WithApiToken */

            /// <summary>
            /// Not async, because C# forbids out parameters in async methods: the connector is
            /// assigned before the task is returned, so the caller holds it at once and awaits the
            /// response. Each call builds a new client and a new connector.
            /// </summary>
            public virtual Task<ApiResponse> CheckAuth(out GarteniaESalesApiConnector connector)
            { /* CheckAuth */
                var eSalesHttpClient = GetInitializedHttpClient();

                connector = new GarteniaESalesApiConnector(eSalesHttpClient, new GarteniaESalesApiEndpointFactory());
                connector.SetAuthToken(apiToken);

                return connector.Authentication.CheckAuth();
            } /* CheckAuth */
        
        #endregion InteractionProvider


        #region PrivateMethods

            /// <summary>
            /// The factory is resolved from the service container on every call rather than being
            /// stored.
            /// </summary>
            private Gartenia.Util.Http.HttpClientFacade GetInitializedHttpClient()
            { /* GetInitializedHttpClient */
                ESalesHttpClientFactory clientFactory = ServiceResolver.ResolveRequired<ESalesHttpClientFactory>();
                return clientFactory.CreateClient(new Uri(url));
            } /* GetInitializedHttpClient */
        
        #endregion PrivateMethods


        #region PrivateFields

            private string url = "";
            private string apiToken = "";

        #endregion PrivateFields
    } /* GarteniaESalesApiAuthChecker */
}
