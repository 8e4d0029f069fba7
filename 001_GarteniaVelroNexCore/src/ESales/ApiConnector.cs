using Gartenia.Util.Events;
using Gartenia.Util.Logging;
using Gartenia.Util.Servicing;
using Gartenia.VelroNex.Core.Config.Api;
using Gartenia.ESales.ApiConnector;
using Gartenia.ESales.ApiConnector.Protocols;

namespace Gartenia.VelroNex.Core.ESales
{
    /// <summary>
    /// Provides the basic functionalities inherited by API Connector modules that concern the communication
    /// with the Gartenia eSales API.
    /// </summary>
    public abstract class ApiConnector
    { /* ApiConnector */
        /// <summary>
        /// Initializes a new instance of an ApiConnector.
        /// </summary>
        /// <param name="eSalesApiConnector">
        /// An inherited GarteniaESalesApiConnector vthat comprises the various api endpoints and provides the api connection.
        /// </param>
        protected ApiConnector(GarteniaESalesApiConnector eSalesApiConnector)
        { /* ApiConnector */
            // Resolved when the connector is built; this fails if no config getter is registered.
            configProvider = ServiceResolver.ResolveRequired<IConfigGetter>();
            this.eSalesApiConnector = eSalesApiConnector;
        } /* ApiConnector */


        #region ConcreteMethods

            /// <summary>
            /// Inspects the Gartenia API Response that includes messages, such as info and error messages, and
            /// logs resulting info messages and throws an exception if errors are included.
            /// </summary>
            protected virtual void HandleReponseMessages(ApiResponse response)
            { /* HandleReponseMessages */
                // Info messages are logged before errors are checked, so they are kept even when
                // the call then throws.
                LogInfos(response);
                HandleErrors(response);
            } /* HandleReponseMessages */


            private void LogInfos(ApiResponse response)
            { /* LogInfos */
                static void LogInfo(Message message)
                { /* LogInfo */
                    LogEvent logEvent = Log.From(typeof(ApiConnector)).As(LogLevel.Information).Concerning("API Connector").
                        Stating(message.Text ?? "").Raise();

                    logEventDispatcher?.Signal(logEvent);
                } /* LogInfo */

                // A null response logs nothing here; HandleErrors reports it.
                response?.Messages.Where(m => m.Type is MessageType.Info).ToList().ForEach(LogInfo);
            } /* LogInfos */

            private void HandleErrors(ApiResponse response)
            { /* HandleErrors */
                List<Exception> errors = [];

                // A null response is an error on its own, without any messages.
                if (response is null)
                    errors.Add(new ConnectorException("Received no response"));
                else
                    if (!response.IsSuccessResponse())
                        response.Messages.Where(m => m.Type is not MessageType.Success).
                            ToList().ForEach((message) => errors.Add(new ConnectorException(message.Text ?? "undefined")));

                // All errors are collected and thrown together, so the caller sees every message
                // at once.
                if (errors.Count > 0)
                    throw new ApiAggregateException(errors);
            } /* HandleErrors */

        #endregion ConcreteMethods


        #region ProtectedFields

            /// <summary>
            /// Static so the local LogInfo function can use it; it stays null when no dispatcher is
            /// registered.
            /// </summary>
            protected static readonly IEventDispatcher<LogEvent>? logEventDispatcher = ServiceResolver.ResolveOptional<IEventDispatcher<LogEvent>>();

            protected IConfigGetter configProvider;
            protected GarteniaESalesApiConnector eSalesApiConnector;

        #endregion ProtectedFields
    } /* ApiConnector */
}
