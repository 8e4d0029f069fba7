/*
 * Exercises the portal connectors resolved through the service container. The connector provider
 * must yield a connector, and an auth check with a wrong token must not succeed. A customer then
 * goes through create, update, a filtered lookup and delete.
 */
using Gartenia.ESales.ApiConnector.Models.Customer;
using Gartenia.Util.Servicing;
using Gartenia.VelroNex.Core.ESales;
using Gartenia.VelroNex.Core.ESales.Api;
using Gartenia.VelroNex.Tests.WorkerService;
using Gartenia.VelroNex.WorkerService;

namespace Gartenia.VelroNex.Tests.Core;

/// <summary>
/// The portal connectors, built as the jobs build them, against the portal stand-in (stubs/esales).
/// </summary>
[Collection("Service")]
public class ESalesConnectorTests
{
    /// <summary>
    /// Resolves the provider, awaits its connector and passes that connector as the constructor
    /// argument when resolving the customer connector.
    /// </summary>
    private static async Task<ICustomerApiConnector> Customers() =>
        ServiceResolver.ResolveRequired<ICustomerApiConnector>(await ServiceResolver.ResolveRequired<IGarteniaESalesApiConnectorProvider>().Get());

    [Fact]
    public async Task TheAuthCheckPassesWithTheTokenOnly()
    {
        Assert.NotNull(await ServiceResolver.ResolveRequired<IGarteniaESalesApiConnectorProvider>().Get());

        // A wrong token may come back as an unsuccessful response or surface as an ApiException.
        // Both count as refusal, and any other exception fails the test.
        var refused = await Record.ExceptionAsync(async () =>
        {
            var response = await new GarteniaESalesApiAuthChecker().WithUrl(ServiceFixture.ApiBaseUrl).WithApiToken("wrong").CheckAuth(out _);
            Assert.False(response.IsSuccessResponse());
        });
        Assert.True(refused is null or Gartenia.ESales.ApiConnector.Protocols.ApiException);
    }

    [Fact]
    public async Task ACustomerIsCreatedUpdatedFoundAndDeleted()
    {
        var customers = await Customers();
        var created = await customers.Create(new Customer { Group = CustomerGroup.Customer, CustomerId = "K-1", ErpId = "test-4713", IsActive = true });

        created.CustomerId = "K-2";
        await customers.Update(created);
        // The filter finds the record by its ERP id, which stays fixed while the customer id
        // changes, so Single also proves that the update created no second record.
        Assert.Equal("K-2", (await customers.GetAll("erp_id==test-4713")).Single().CustomerId);

        await customers.Delete(created);
        Assert.Empty(await customers.GetAll("erp_id==test-4713"));
    }
}
