/*
 * Internal to the assembly, as no access modifier is given; names five order position kinds, each
 * tagged with a lowercase string, three of them snake_case.
 */
namespace Gartenia.ESales.ApiConnector.Protocols.Json.Order
{
    enum OrderPositionType
    {
        [StringValue("delivery_address")]
        DeliveryAddress,
        [StringValue("order_type")]
        OrderType,
        [StringValue("container")]
        Container,
        [StringValue("product")]
        Product,
        [StringValue("delivery_datetime")]
        DeliveryDateTime
    }
}
