/*
 * Customer groups, each tied by a StringValue attribute to its lowercase name, including an
 * undefined value.
 */
namespace Gartenia.ESales.ApiConnector.Models.Customer;

public enum CustomerGroup
{
    [StringValue("customer")]
    Customer,

    [StringValue("subcustomer")]
    SubCustomer,

    [StringValue("client")]
    Client,

    [StringValue("undefined")]
    Undefined,
}
