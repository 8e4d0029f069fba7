/*
 * Tests the value semantics of the portal models. Pairs that differ only in fields outside a
 * model's identity must compare equal and hash alike. An order clone must carry over its own
 * fields and its status history entries, including their comments and notification groups.
 */
using Gartenia.ESales.ApiConnector.Models.Address;
using Gartenia.ESales.ApiConnector.Models.Customer;
using Gartenia.ESales.ApiConnector.Models.DisposalVerification;
using Gartenia.ESales.ApiConnector.Models.Notification;
using Gartenia.ESales.ApiConnector.Models.Order;
using Catalog = Gartenia.ESales.ApiConnector.Models.Catalog;

namespace Gartenia.VelroNex.Tests.ESales;

public class ModelTests
{
    [Fact]
    public void ModelsThatAreEqualHashAlike()
    {
        (object, object)[] equalPairs =
        [
            (new Address { Id = 1, ErpId = "a" }, new Address { Id = 1, ErpId = "b" }),
            (new WeighingReceipt { Id = 1, ErpId = "a" }, new WeighingReceipt { Id = 1, ErpId = "b" }),
            (new HistoryStatus { Code = StatusCode.New, StatusDateTime = DateTime.UnixEpoch }, new HistoryStatus { Code = StatusCode.New }),
            (new Status { Code = StatusCode.New, State = StatusState.Open }, new Status { Code = StatusCode.New, State = StatusState.Complete }),
            (new Order { Id = 1, ErpId = "a" }, new Order { Id = 1, ErpId = "b" }),
            (new OrderStub { Id = 1, ErpId = "a" }, new OrderStub { Id = 1, ErpId = "b" }),
            (new Catalog.Container { Id = 1, ErpId = "a", Note = "n" }, new Catalog.Container { Id = 2, ErpId = "a", Note = "n" }),
            (new Container { Id = 1, ErpId = "a", Note = "n" }, new Container { Id = 1, ErpId = "b", Note = "n" }),
            (new Catalog.OrderType { Code = Catalog.OrderTypeCode.DisposalOrderRegular, Id = 1, ErpId = "a" },
             new Catalog.OrderType { Code = Catalog.OrderTypeCode.DisposalOrderRegular, Id = 1, ErpId = "b", Name = "n" }),
            (new Catalog.Bulkgood { Id = 1, ErpId = "a", Category = Catalog.BulkgoodCategory.Sand }, new Catalog.Bulkgood { Id = 1, ErpId = "b" }),
            (new Catalog.Wastetype { Id = 1, AVV = "170107" }, new Catalog.Wastetype { Id = 1, AVV = "170504" }),
            (new Customer { Group = CustomerGroup.Customer, Id = 1, ErpId = "a" }, new Customer { Group = CustomerGroup.Customer, Id = 1, ErpId = "b" })
        ];

        // Each pair differs only in fields its equality ignores, for example ErpId on addresses,
        // orders and customers, the time on HistoryStatus, State on Status, AVV on waste types,
        // and Id on catalog containers, where ErpId decides equality instead. Equal hash codes are
        // required too, since sets and dictionaries depend on equal objects hashing alike.
        Assert.All(equalPairs, pair =>
        {
            Assert.Equal(pair.Item1, pair.Item2);
            Assert.Equal(pair.Item1.GetHashCode(), pair.Item2.GetHashCode());
        });
    }

    [Fact]
    public void AnOrderCloneKeepsItsOwnFieldsAndItsStatusHistory()
    {
        var order = new Order
        {
            Id = 1, ServiceType = OrderServiceType.Disposal, Source = "portal", Reference = "Bestellung Lindenweg",
            StatusHistory = [new HistoryStatus { Code = StatusCode.Error, Comment = "c", NotificationUserGroups = [NotificationUserGroup.Sales] }]
        };

        // The order sets a service type, source and reference, plus one history entry with a
        // comment and a notification group, so the asserts show whether Clone carries each of them
        // over.
        var clone = order.Clone();

        Assert.Equal((OrderServiceType.Disposal, "portal", "Bestellung Lindenweg"), (clone.ServiceType, clone.Source, clone.Reference));
        // Single also checks that the cloned history holds exactly one entry.
        Assert.Equal("c", clone.StatusHistory.Single().Comment);
        Assert.Equal([NotificationUserGroup.Sales], clone.StatusHistory.Single().NotificationUserGroups);
    }
}
