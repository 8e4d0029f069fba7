/*
 * Four coarse order states whose StringValue tags are uppercase, unlike the lowercase StatusCode
 * strings.
 */
namespace Gartenia.ESales.ApiConnector.Models.Order
{
    public enum StatusState {
        [StringValue("OPEN")]
        Open,
        [StringValue("PROCESSING")]
        Processing,
        [StringValue("COMPLETE")]
        Complete,
        [StringValue("CANCELED")]
        Canceled
    }
}
