using Gartenia.VelroNex.Core.ESales.Api;
using Gartenia.ESales.ApiConnector;
using Gartenia.ESales.ApiConnector.Models.Catalog;
using Gartenia.ESales.ApiConnector.Protocols.CatalogApi;

namespace Gartenia.VelroNex.Core.ESales
{
    /// <summary>
    /// Provides the services that handle the communication regarding containers with the Gartenia API.
    /// </summary>
    public class ContainerApiConnector : ApiConnector, IContainerApiConnector
    { /* ContainerApiConnector */
        /// <summary>
        /// Initializes a new instance of the ContainerApiConnector. 
        /// </summary>
        /// <param name="eSalesApiConnector">
        /// An inherited GarteniaESalesApiConnector vthat comprises the various api endpoints and provides the api connection.
        /// </param>
        public ContainerApiConnector(GarteniaESalesApiConnector eSalesApiConnector) : base(eSalesApiConnector) {}


        #region ConcreteMethods

            /// <summary>
            /// Returns the container as the portal created it, including its assigned Id.
            /// </summary>
            public async Task<Container> Create(Container item)
            { /* Create */
                var response = await eSalesApiConnector.Catalog.CreateItem<Container>(item);

                HandleReponseMessages(response);
                
                return response.Result.Item;
            } /* Create */

            /// <summary>
            /// Sends a patch, so only the fields that get serialized are changed in the portal.
            /// </summary>
            public async Task<Container> Update(Container item)
            { /* Update */
                var response = await eSalesApiConnector.Catalog.PatchItem<Container>(item);

                HandleReponseMessages(response);
                
                return response.Result.Item;
            } /* Update */


            /// <summary>
            /// The filter is passed through unchanged; null asks for all containers.
            /// </summary>
            public async Task<List<Container>> GetAll(string? filter = null)
            { /* GetAll */
                var response = await eSalesApiConnector.Catalog.GetAllItems<Container>(filter);

                HandleReponseMessages(response);
                
                return response.Result.Items;
            } /* GetAll */

            public async Task Delete(Container item)
            { /* Delete */
                // The container must have an Id; a null Id throws before any request is sent.
                var response = await eSalesApiConnector.Catalog.DeleteItemById<Container>(item.Id!.Value);
                HandleReponseMessages(response);
            } /* Delete */

        #endregion ConcreteMethods
    } /* ContainerApiConnector */
}
