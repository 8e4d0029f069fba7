/*
 * Serializes a customer with a contract resolver that keeps only the named null property, then
 * checks the JSON. A null ErpId stays as an explicit null under erp_id, while a null CustomerId is
 * dropped. The group is written as lower-case text, the active flag as 1, and each property uses
 * its wire name.
 */
using Gartenia.ESales.ApiConnector.Models.Customer;
using Gartenia.ESales.ApiConnector.Protocols.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Gartenia.VelroNex.Tests.ESales;

public class RequestBodyTests
{
    [Fact]
    public void ACustomerUpdateCarriesWireNamesAndTheNamedNullOnly()
    {
        var customer = new Customer { Id = 7, Group = CustomerGroup.SubCustomer, IsActive = true, ErpId = null!, CustomerId = null! };

        var body = JObject.Parse(JsonConvert.SerializeObject(customer,
            new JsonSerializationBehavior { ContractResolver = new NullValueInclusionContractResolver("ErpId") }));

        Assert.Equal(JTokenType.Null, body["erp_id"]!.Type);
        Assert.False(body.ContainsKey("customer_id"));
        Assert.Equal("subcustomer", (string?)body["group"]);
        Assert.Equal(1, (int?)body["active"]);
        Assert.Equal(7, (int?)body["id"]);
    }
}
