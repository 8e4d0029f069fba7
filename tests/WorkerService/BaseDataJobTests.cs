/*
 * Runs the base data job end to end against the ERP database and the portal. SQL on the ERP link
 * table and portal lookups then check that order types and units are linked, that valid materials
 * and containers are sent, and that records removed from the ERP are deleted and unlinked. A
 * portal that cannot be reached must fail the job before any link changes.
 */
using Gartenia.Util.Servicing;
using Gartenia.VelroNex.WorkerService.Config.Api;
using Gartenia.VelroNex.WorkerService.Jobs;
using static Gartenia.VelroNex.Tests.WorkerService.StandIns;

namespace Gartenia.VelroNex.Tests.WorkerService;

[Collection("Service")]
public class BaseDataJobTests
{
    /// <summary>
    /// Resolves and runs the job through the shared service fixture.
    /// </summary>
    public static void Run() => ServiceFixture.Run<BaseDataJob>();

    [Fact]
    public void ItLinksThePortalsOrderTypesAndUnitsAndSendsTheValidMaterialsAndContainers()
    {
        Run();

        // Linked order types are counted by distinct portal id.
        Assert.Equal(9, Erp("SELECT ExtId FROM dba.ExtId WHERE ExtBez = 'ESALES.OrderType'").Distinct().Count());
        Assert.Equal(["1", "2", "3"], Erp("SELECT ExtId FROM dba.ExtId WHERE ExtBez = 'ESALES.Unit' ORDER BY ExtId"));
        var materials = PortalErpIds("catalog-items/wastetype", "items") + "," + PortalErpIds("catalog-items/bulkgood", "items");
        Assert.Contains("1001,1002", materials);
        Assert.Contains("2001,2002", materials);
        // Material 9001 must be absent, so only the valid materials reach the portal.
        Assert.DoesNotContain("9001", materials);
        Assert.Contains("AK10,AM07,BB01", PortalErpIds("catalog-items/container", "items"));
        // The portal id comes from the ERP link row for material 1001, and the portal record under
        // that id must carry 1001 as its erp_id, which shows the link points at the right record.
        var portalId = Erp("SELECT ExtId FROM dba.ExtId WHERE ExtBez = 'ESALES.Product' AND IntId = '1001'").Single();
        Assert.Equal("1001", (string?)PortalRecord("catalog-items/wastetype", "items", portalId!)!["erp_id"]);
    }

    [Fact]
    public void WhatWasRemovedFromTheErpIsDeletedInThePortalAndUnlinked()
    {
        Run();
        // A new material is added and the job runs again, so it is sent and linked before it is
        // removed.
        Erp("INSERT INTO dba.Sorte (SrtNr, Bez, AbfallJN, EakNr, Einh) VALUES ('7001', 'Beton', 'J', '170101', 't')");
        Run();
        var portalId = Erp("SELECT ExtId FROM dba.ExtId WHERE ExtBez = 'ESALES.Product' AND IntId = '7001'").Single();

        Erp("DELETE FROM dba.Sorte WHERE SrtNr = '7001'");
        // A link row for unit kg is written directly rather than by the job, and the final asserts
        // expect the next run to remove it.
        Erp("INSERT INTO dba.ExtId (TableName, IntId, ExtId, ExtBez) VALUES ('EinhDef', 'kg', '99', 'ESALES.Unit')");
        Run();

        Assert.Null(PortalRecord("catalog-items/wastetype", "items", portalId!));
        Assert.Empty(Erp("SELECT ExtId FROM dba.ExtId WHERE ExtBez = 'ESALES.Product' AND IntId = '7001'"));
        Assert.Empty(Erp("SELECT ExtId FROM dba.ExtId WHERE ExtBez = 'ESALES.Unit' AND IntId = 'kg'"));
    }

    [Fact]
    public void WithThePortalUnreachableItFailsBeforeAnyStep()
    {
        var config = ServiceResolver.ResolveRequired<IAppliedConfig>();
        var settingsFile = Gartenia.VelroNex.WorkerService.Config.ConfigFileHelper.GetAppSettingsFilePath();
        var settings = File.ReadAllText(settingsFile);
        // Points the portal URL in the settings file elsewhere and reloads the config. The finally
        // block writes back the original text and reloads, so later tests in the collection use
        // the usual portal.
        File.WriteAllText(settingsFile, settings.Replace(ServiceFixture.ApiBaseUrl, "http://127.0.0.1:9/"));
        config.Load();
        var links = Erp("SELECT Id FROM dba.ExtId").Count;
        try
        {
            // Result blocks on the job's task. The link count taken beforehand must be unchanged,
            // which shows no step wrote a link.
            var result = ServiceResolver.ResolveRequired<BaseDataJob>().ExecuteNow(CancellationToken.None).Result;

            Assert.Equal(JobResultType.Failure, result.Type);
            Assert.NotEmpty(result.Message);
            Assert.Equal(links, Erp("SELECT Id FROM dba.ExtId").Count);
        }
        finally
        {
            File.WriteAllText(settingsFile, settings);
            config.Load();
        }
    }
}
