/*
 * Address kinds, each tied by a StringValue attribute to its lowercase name.
 */
namespace Gartenia.ESales.ApiConnector.Models.Address
{
    public enum AddressType
    {
        [StringValue("basedata")]
        Basedata,
        [StringValue("delivery")]
        Delivery,
        [StringValue("billing")]
        Billing
    }
}
