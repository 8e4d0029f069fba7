using System.Threading.Tasks;
using Gartenia.ESales.ApiConnector.Protocols;

namespace Gartenia.ESales.ApiConnector.Endpoints
{
    /// <summary>
    /// Endpoints used mainly to authenticate client in the service.
    /// </summary>
    public class AuthenticationApi : Endpoint
    {
        readonly ESalesApiConnector connector;

        public AuthenticationApi(ESalesApiConnector connector)
        {
            this.connector = connector;
        }

        /// <summary>
        /// Check whether the client is correctly authenticated.
        /// </summary>
        public async Task<ApiResponse> CheckAuth()
        {
            // Authentication failures arrive as the exceptions raised while parsing the response,
            // not as a false result.
            return await PerformExceptionHandledConnectorOperation(async () =>
                await ParseResponse<ApiResponse>(
                    await connector.GetAsync("check-auth")));
        }
    }
}
