using Gartenia.Util.Logging;
using Gartenia.VelroNex.Core.ESales.Api;
using Gartenia.ESales.ApiConnector;

namespace Gartenia.VelroNex.Core.ESales
{
    /// <summary>
    /// Provides the service that transmits log events via the Gartenia API.
    /// </summary>
    public class LoggingApiConnector : ApiConnector, ILoggingApiConnector
    { /* LoggingApiConnector */
        /// <summary>
        /// Initializes a new instance of the LoggingApiConnector. 
        /// </summary>
        /// <param name="eSalesApiConnector">
        /// An inherited GarteniaESalesApiConnector vthat comprises the various api endpoints and provides the api connection.
        /// </param>
        public LoggingApiConnector(GarteniaESalesApiConnector eSalesApiConnector) : base(eSalesApiConnector) {}


        #region ConcreteMethods

            /// <summary>
            /// Unlike the other connectors, the response is not checked here, so portal errors are
            /// not raised.
            /// </summary>
            public async Task Log(LogEvent logEvent)
            { /* Log */
                await eSalesApiConnector.Logging.Log(logEvent);
            } /* Log */
            
        #endregion ConcreteMethods
    } /* LoggingApiConnector */
}
