/*
 * Lists four order service kinds; WasteCollection is the only one tagged with a snake_case string,
 * waste_collection.
 */
namespace Gartenia.ESales.ApiConnector.Models.Order
{
    public enum OrderServiceType
    {
        [StringValue("disposal")]
        Disposal,
        [StringValue("delivery")]
        Delivery,
        [StringValue("waste_collection")]
        WasteCollection,
        [StringValue("pickup")]
        Pickup
    }
}
