namespace Gartenia.ESales.ApiConnector.Models.Catalog;

/// <summary>
/// Each member's StringValue is the code sent to and read from the service.
/// </summary>
public enum OrderTypeCode
{
    [StringValue("put")]
    Put,

    [StringValue("pickup")]
    Pickup,

    [StringValue("switch")]
    Switch,

    /// <summary>
    /// changeover
    /// </summary>
    [StringValue("changeover")]
    ChangeOver,

    /// <summary>
    /// clear
    /// </summary>
    [StringValue("clear")]
    Clear,

    [StringValue("transport")]
    Transport,

    [StringValue("empty")]
    Empty,

    [StringValue("loading")]
    Loading,

    [StringValue("delivery")]
    Delivery
}
