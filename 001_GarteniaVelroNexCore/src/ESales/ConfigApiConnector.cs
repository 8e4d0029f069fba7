using Gartenia.VelroNex.Core.ESales.Api;
using Gartenia.ESales.ApiConnector;
using Gartenia.ESales.ApiConnector.Protocols.ConfigApi;

namespace Gartenia.VelroNex.Core.ESales
{
    /// <summary>
    /// Provides the services that retrieve and update the values of additional general system configurations
    /// via the Gartenia API.
    /// </summary>
    public class ConfigApiConnector : ApiConnector, IConfigApiConnector
    { /* ConfigApiConnector */
        /// <summary>
        /// Initializes a new instance of the ConfigApiConnector. 
        /// </summary>
        /// <param name="eSalesApiConnector">
        /// An inherited GarteniaESalesApiConnector vthat comprises the various api endpoints and provides the api connection.
        /// </param>
        public ConfigApiConnector(GarteniaESalesApiConnector eSalesApiConnector) : base(eSalesApiConnector) {}


        #region ConcreteMethods
        
            /// <summary>
            /// Reads a system configuration value by path and code; throws ApiAggregateException
            /// when the response holds errors.
            /// </summary>
            public async Task<string> Get(string path, string code)
            { /* Get */
                var response = await eSalesApiConnector.Config.GetSystemConfigByPathAndCode(path, code);

                HandleReponseMessages(response);
                
                return response.Result.Value;
            } /* Get */

            /// <summary>
            /// Writes a system configuration value and returns the value the portal reports back.
            /// </summary>
            public async Task<string> Update(string path, string code, string value)
            { /* Update */
                var response = await eSalesApiConnector.Config.UpdateSystemConfigByPathAndCode(path, code, value);

                HandleReponseMessages(response);
                
                return response.Result.Value;
            } /* Update */
            
        #endregion ConcreteMethods
    } /* ConfigApiConnector */
}
