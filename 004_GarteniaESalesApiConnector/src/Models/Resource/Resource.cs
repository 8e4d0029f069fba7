using Newtonsoft.Json;
using Gartenia.ESales.ApiConnector.Protocols.Json;

namespace Gartenia.ESales.ApiConnector.Models.Resource;

/// <summary>
/// An ESales Resource.
/// </summary>
public abstract class Resource
{
    /// <summary>
    /// ID of the resource on ESales.
    /// </summary>
    [JsonProperty("id")]
    public int? Id { get; set; }

    /// <summary>
    /// ERP system ID of the resource.
    /// </summary>
    [JsonProperty("erp_id")]
    public string? ErpId { get; set; }

    /// <summary>
    /// Resource type saved to the system.
    /// </summary>
    [JsonProperty("type")]
    [JsonConverter(typeof(LowerCaseStringEnumConverter))]
    public ResourceType? Type { get; set; }
}
