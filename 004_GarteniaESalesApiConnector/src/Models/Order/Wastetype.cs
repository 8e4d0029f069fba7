/*
 * Reuses the catalog waste type for orders and changes only how it is written to JSON.
 */
using Gartenia.ESales.ApiConnector.Models.Catalog;
using Gartenia.ESales.ApiConnector.Protocols.Json;
using Newtonsoft.Json;

namespace Gartenia.ESales.ApiConnector.Models.Order;

/// <summary>
/// Newtonsoft passes these four names to the converter's constructor.
/// </summary>
[JsonConverter(typeof(SelectedPropertyWriteConverter), "id", "unit_id", "amount", "confirmed_amount")]
public class Wastetype : Catalog.Wastetype
{
}
