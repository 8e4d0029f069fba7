using Gartenia.ESales.ApiConnector.Protocols.Json;
using Newtonsoft.Json;

namespace Gartenia.ESales.ApiConnector.Models.Order;

/// <summary>
/// Bulkgood model.
/// </summary>
[JsonConverter(typeof(SelectedPropertyWriteConverter), "id", "unit_id", "amount", "confirmed_amount")]
public class Bulkgood : Catalog.Bulkgood
{
}
