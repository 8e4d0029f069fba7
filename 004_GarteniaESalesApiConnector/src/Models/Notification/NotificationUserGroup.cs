/*
 * Enumerates three user groups for the notification models, each tagged with a lowercase
 * StringValue string.
 */
using Gartenia.ESales.ApiConnector.Protocols.Json;
using Newtonsoft.Json;

namespace Gartenia.ESales.ApiConnector.Models.Notification
{
    /// <summary>
    /// Newtonsoft.Json uses LowerCaseStringEnumConverter for this enum wherever it is serialized or
    /// read, instead of its default integer form.
    /// </summary>
    [JsonConverter(typeof(LowerCaseStringEnumConverter))]
    public enum NotificationUserGroup
    {
        [StringValue("client")]
        Client,
        [StringValue("customer")]
        Customer,
        [StringValue("sales")]
        Sales
    }
}
