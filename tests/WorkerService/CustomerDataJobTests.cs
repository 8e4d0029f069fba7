/*
 * Checks the customer data job against the portal and the ERP database that all tests of the
 * "Service" collection share. Each test runs the job through ServiceFixture.Run, then reads what
 * landed on each side through Portal, PortalRecord, PortalErpIds and Erp. Earlier tests' records
 * stay in place, so id lists are mostly checked with Contains rather than Equal. The test that
 * changes a customer puts it back in a finally block.
 */
using Gartenia.Util.Logging;
using Gartenia.Util.Servicing;
using Gartenia.VelroNex.WorkerService.Jobs;
using Gartenia.VelroNex.WorkerService.Logging.Api;
using static Gartenia.VelroNex.Tests.WorkerService.StandIns;

namespace Gartenia.VelroNex.Tests.WorkerService;

[Collection("Service")]
public class CustomerDataJobTests
{
    /// <summary>
    /// Public so that OrderDataJobTests can run this job before its own; ServiceFixture.Run fails
    /// the calling test unless the job reports success.
    /// </summary>
    public static void Run() => ServiceFixture.Run<CustomerDataJob>();

    [Fact]
    public void ItImportsThePortalsDeliveryAddressAndSendsTheErpsCustomersAddressesAndContainers()
    {
        // The base data job runs before this one, in the same order OrderDataJobTests uses.
        BaseDataJobTests.Run();
        Run();

        // After the import, the portal's delivery address 1 carries the ERP LOrtId in erp_id; the
        // queries below look that id up in the link table and the location table.
        var importedId = (string?)PortalRecord("addresses/delivery", "addresses", 1)!["erp_id"];
        Assert.Equal(["1"], Erp("SELECT ExtId FROM dba.ExtId WHERE ExtBez = 'ESALES.Address' AND IntId = ?", importedId!));
        Assert.Equal(["10001"], Erp("SELECT KndNr FROM dba.LOrt WHERE LOrtId = ?", importedId!));
        Assert.Equal(["Max Lindner"], Erp("SELECT Ansprech FROM dba.AdrTelefon JOIN dba.LOrt ON AdrId = LoAdrId WHERE LOrtId = ?", importedId!));
        // Contains on the joined, sorted list, so "10001,10002" is found even when further ids
        // follow; 10003 must not be sent.
        Assert.Contains("10001,10002", PortalErpIds("customers", "customers"));
        Assert.DoesNotContain("10003", PortalErpIds("customers", "customers"));
        Assert.Equal(["10001", "10002"], Erp("SELECT KndNr FROM dba.Kunde WHERE LastAnPortal IS NOT NULL AND PortalJN = 'J' ORDER BY KndNr"));
        Assert.Contains("1,2,3", PortalErpIds("addresses/delivery", "addresses"));
        // Split so that "4" is compared as a whole id; a substring test would also match an id
        // such as "14".
        Assert.DoesNotContain("4", PortalErpIds("addresses/delivery", "addresses")!.Split(','));
        // Every location sent is marked with LastAnPortal: the three listed ones, plus the
        // imported address, which sorts last by LOrtId.
        Assert.Equal(Erp("SELECT LOrtId FROM dba.LOrt WHERE LastAnPortal IS NOT NULL ORDER BY LOrtId"), ["1", "2", "3", importedId]);
        Assert.Equal("1,2", PortalErpIds("resources/container", "resources"));
    }

    [Fact]
    public void ACustomerEnteredInThePortalAndARejectedAddressAreLoggedWhileTheRestGoesThrough()
    {
        Run();

        var errors = ServiceResolver.ResolveRequired<ILogEventCollector>().GetLogEventCollection(LogLevel.Error);
        // The module is checked as well, so the match is an entry of this job and not another
        // error that names the same id.
        Assert.Contains(errors, e => e.Message.Contains("Portal ID '2'") && e.Module == "Kundendatenabgleich");
        Assert.Contains(errors, e => e.Message.Contains("Baustelle Feldweg"));
        // Portal customer 2 stays without an erp_id, while the other customers still arrive, as
        // the next line shows.
        Assert.Null((string?)PortalRecord("customers", "customers", 2)!["erp_id"]);
        Assert.Contains("10001,10002", PortalErpIds("customers", "customers"));
    }

    [Fact]
    public void AChangedCustomerIsUpdatedAndOneNoLongerForThePortalIsRemovedThere()
    {
        Run();
        // The portal id of ERP customer 10002, taken from the link row the first run wrote; Single
        // fails if there is none or more than one.
        var portalId = Erp("SELECT ExtId FROM dba.ExtId WHERE ExtBez = 'ESALES.Customer' AND IntId = '10002'").Single();
        try
        {
            Erp("UPDATE dba.Adresse SET Name1 = 'Schmidt Erdbau KG' WHERE AdrId = (SELECT KuAdrId FROM dba.Kunde WHERE KndNr = '10002')");
            // UpdDatum is set a minute ahead, so it lies after the time of the run above.
            Erp("UPDATE dba.Kunde SET UpdDatum = NOW() + INTERVAL 1 MINUTE WHERE KndNr = '10002'");
            Run();
            Assert.StartsWith("Schmidt Erdbau KG", (string?)PortalRecord("customers", "customers", portalId!)!["address"]!["company"]);

            // Clearing the portal flag must remove both the portal record and the ERP link row.
            Erp("UPDATE dba.Kunde SET PortalJN = 'N' WHERE KndNr = '10002'");
            Run();
            Assert.Null(PortalRecord("customers", "customers", portalId!));
            Assert.Empty(Erp("SELECT ExtId FROM dba.ExtId WHERE ExtBez = 'ESALES.Customer' AND IntId = '10002'"));
        }
        finally
        {
            // Sets the flag back and clears LastAnPortal, then runs the job again so the customer
            // is back on the portal for the other tests, also when an assertion above failed.
            Erp("UPDATE dba.Kunde SET PortalJN = 'J', LastAnPortal = NULL WHERE KndNr = '10002'");
            Run();
        }
    }
}
