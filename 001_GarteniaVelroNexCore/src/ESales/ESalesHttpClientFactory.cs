/*
 * Builds preconfigured HTTP clients for the eSales API. Each client gets the given base address,
 * prefers HTTP/3, clears the default headers, asks for JSON and names this library and its
 * assembly version as the user agent.
 */
using System.Net;
using System.Reflection;
using System.Net.Http.Headers;

using Gartenia.Util.Http;

namespace Gartenia.VelroNex.Core.ESales
{
    public class ESalesHttpClientFactory
    { /* ESalesHttpClientFactory */
        #region PublicMethods

            /// <summary>
            /// One handler is created per factory and passed to every client this instance creates.
            /// </summary>
            public ESalesHttpClientFactory()
                => httpClientHandler = new HttpClientHandler();
            
            
            public virtual HttpClientFacade CreateClient(Uri uri)
            { /* CreateClient */
                // HTTP/3 is requested, and the version policy lets a request fall back to HTTP/2
                // or HTTP/1.1 when the server cannot use it.
                HttpClientFacade httpClient = new (httpClientHandler)
                {
                    BaseAddress = uri,
                    DefaultRequestVersion = HttpVersion.Version30,
                    DefaultVersionPolicy = HttpVersionPolicy.RequestVersionOrLower
                };

                // Cleared first so that only the Accept and User-Agent values added below are sent
                // by default.
                httpClient.DefaultRequestHeaders.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                httpClient.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue("VelroNexCoreLib", GetOwnVersion().ToString()));

                return httpClient;
            } /* CreateClient */

        #endregion PublicMethods


        #region HelperMethods
        
            private static Version GetOwnVersion()
                => Assembly.GetExecutingAssembly()?.GetName().Version ?? new Version(0,0,0,0);
            
        #endregion HelperMethods
        

        #region PrivateFields

            private readonly HttpClientHandler httpClientHandler;

        #endregion PrivateFields
    } /* ESalesHttpClientFactory */
}
