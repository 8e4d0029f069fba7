/*
 * Checks the order data job. Run executes the base data, customer data and order data jobs in that
 * order. The tests then read ERP tables and portal routes to see what was imported and what was
 * sent. One test posts a portal order the job cannot import and waits for the error status the job
 * adds to it.
 */
using Gartenia.Util.Timing;
using Gartenia.VelroNex.WorkerService.Jobs;
using static Gartenia.VelroNex.Tests.WorkerService.StandIns;

namespace Gartenia.VelroNex.Tests.WorkerService;

[Collection("Service")]
public class OrderDataJobTests
{
    /// <summary>
    /// All three jobs run on each call, so an order test does not rely on another test having run
    /// the earlier jobs.
    /// </summary>
    private static void Run()
    {
        BaseDataJobTests.Run();
        CustomerDataJobTests.Run();
        ServiceFixture.Run<OrderDataJob>();
    }

    [Fact]
    public void ItImportsThePortalsOrderAndSendsTheErpsOrdersAndWeighingReceipts()
    {
        Run();

        // The link row maps portal order 1 to its ERP request in ConVgExt; Single fails when there
        // is no such row or more than one.
        var requestId = Erp("SELECT IntId FROM dba.ExtId WHERE ExtBez = 'ESALES.Order' AND TableName = 'ConVgExt' AND ExtId = '1'").Single();
        Assert.Equal(["10001"], Erp("SELECT KndNr FROM dba.ConVgExt WHERE CVgMsgId = ?", requestId!));
        Assert.Equal("Bitte vormittags stellen - Zufahrt über den Hof", (string?)Portal("order/1")!["order"]!["customer_note"]);
        // Contains, because other orders may sort around these; 500004 must not be sent.
        Assert.Contains("500001,500002,500003", PortalErpIds("orders", "orders"));
        Assert.DoesNotContain("500004", PortalErpIds("orders", "orders"));
        var portalId = Erp("SELECT ExtId FROM dba.ExtId WHERE ExtBez = 'ESALES.Order' AND TableName = 'ConVg' AND IntId = '500001'").Single();
        var order = Portal($"order/{portalId}")!["order"]!;
        // The sent order's type code and the erp_ids of its container, product and delivery
        // address, compared as one list.
        Assert.Equal(["disposalorderregular", "AM07", "1001", "1"],
            [(string?)order["order_type"]!["code"], (string?)order["container"]!["erp_id"], (string?)order["product"]!["erp_id"], (string?)order["delivery_address"]!["erp_id"]]);
        Assert.Equal("900001", PortalErpIds("weighing-receipts", "weighing_receipts"));
    }

    [Fact]
    public void AnOrderThatCannotBeImportedGetsTheErrorStatusForSales()
    {
        // The order is for portal customer 2, which CustomerDataJobTests shows stays without an
        // erp_id; the new order's portal id comes from the answer.
        var id = (int)Post("order", """
            { "customer_id": 2, "service_type": "disposal", "business_type": "b2b", "delivery_address": { "id": 1 }, "order_type": { "id": 1 },
              "status_history": [ { "code": "new", "state": "OPEN", "status_datetime": "2026-01-02 03:04:05" } ] }
            """)["order"]!["id"]!;

        Run();

        // Polls for up to ten seconds until the job has added a second entry to the single posted
        // status.
        Assert.True(ConditionAwaiter.WaitUntil(() => Portal($"order/{id}")!["order"]!["status_history"]!.AsArray().Count == 2, TimeSpan.FromSeconds(10)));
        var status = Portal($"order/{id}")!["order"]!["status_history"]![1]!;
        Assert.Equal("error", (string?)status["code"]);
        Assert.Equal("sales", (string?)status["notify_user_groups"]![0]);
        // The failed order must not leave a link row behind.
        Assert.Empty(Erp("SELECT IntId FROM dba.ExtId WHERE ExtBez = 'ESALES.Order' AND TableName = 'ConVgExt' AND ExtId = ?", id.ToString()));
    }
}
