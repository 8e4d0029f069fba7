using Gartenia.ESales.ApiConnector;

namespace Gartenia.VelroNex.WorkerService;

/// <summary>
/// Stellt eine Instanz des konfigurierten ESales-API-Connectors bereit.
/// </summary>
public interface IGarteniaESalesApiConnectorProvider
{
    /// <summary>
    /// Liefert den ESales-API-Connector.
    /// </summary>
    /// <returns>Die Instanz des ESales-API-Connectors.</returns>
    Task<GarteniaESalesApiConnector> Get();
}
