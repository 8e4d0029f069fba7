/*
 * Covers the result validators for delivery addresses, orders and products. Each throws
 * ResultValidationException when a record lacks what the portal needs. Small builders produce a
 * valid record by default, and each case changes one field to show which rule trips.
 */
using Gartenia.ESales.ApiConnector.Models.Address;
using Gartenia.ESales.ApiConnector.Models.Order;
using Gartenia.VelroNex.Core.Talvalix.Database;
using Gartenia.VelroNex.Core.Talvalix.Database.ResultValidator;
using OrderType = Gartenia.ESales.ApiConnector.Models.Order.OrderType;
using DeliveryAddress = Gartenia.ESales.ApiConnector.Models.Address.DeliveryAddress;
using OrderDeliveryAddress = Gartenia.ESales.ApiConnector.Models.Order.DeliveryAddress;

namespace Gartenia.VelroNex.Tests.Core;

public class ValidatorTests
{
    /// <summary>
    /// By default the address has a customer and a full postal address but no coordinates. Tests
    /// pass a blank street or coordinates to move between the two rules.
    /// </summary>
    private static DeliveryAddress Address(string street = "Hauptstr.", double? lat = null, double? lon = null) => new()
    {
        CustomerId = 3, Name = "Lager", Street = street, ZipCode = "12345", City = "Musterstadt", Latitude = lat, Longitude = lon
    };

    [Fact]
    public void ADeliveryAddressNeedsACustomerAndAPostalAddressUnlessItHasCoordinates()
    {
        var validator = new DeliveryAddressValidator();

        validator.Validate(Address());
        // A whitespace-only street passes only when both latitude and longitude are set; with one
        // coordinate and an empty street the address fails.
        validator.Validate(Address(street: " ", lat: 51.5, lon: 7.4));
        Assert.Throws<ResultValidationException>(() => validator.Validate(Address(street: " ")));
        Assert.Throws<ResultValidationException>(() => validator.Validate(Address(street: "", lat: 51.5)));
        var withoutCustomer = Address();
        // A customer id of zero counts as no customer.
        withoutCustomer.CustomerId = 0;
        Assert.Throws<ResultValidationException>(() => validator.Validate(withoutCustomer));
    }

    /// <summary>
    /// The default order has a delivery address id and an order type id but a null product. That
    /// passes while the service type keeps its default, but fails once it is set to Pickup.
    /// </summary>
    private static Order Order(int? addressId = 2, int? orderTypeId = 4, Bulkgood? product = null) => new()
    {
        ErpId = "L1", CustomerId = 1,
        DeliveryAddress = new OrderDeliveryAddress { Id = addressId },
        OrderType = new OrderType { Id = orderTypeId },
        Product = product!
    };

    [Fact]
    public void AnOrderNeedsItsPortalReferences()
    {
        var validator = new OrderValidator();

        validator.Validate(Order());
        validator.Validate(Order(product: new Bulkgood { Id = 5, UnitId = 6 }));
        Assert.Throws<ResultValidationException>(() => validator.Validate(Order(addressId: null)));
        // An order type id of zero is treated the same as a missing id.
        Assert.Throws<ResultValidationException>(() => validator.Validate(Order(orderTypeId: 0)));
        // A product without a UnitId fails, so an order's product must carry the portal id of its
        // unit.
        Assert.Throws<ResultValidationException>(() => validator.Validate(Order(product: new Bulkgood { Id = 5 })));
        var pickupWithoutProduct = Order();
        pickupWithoutProduct.ServiceType = OrderServiceType.Pickup;
        Assert.Throws<ResultValidationException>(() => validator.Validate(pickupWithoutProduct));
    }

    [Fact]
    public void AProductNeedsThePortalIdOfItsUnit()
    {
        var validator = new ProductValidator();

        validator.Validate(new Gartenia.ESales.ApiConnector.Models.Catalog.Bulkgood { UnitId = 6 });
        // The unit rule applies to both catalog product kinds shown here, a bulk good and a waste
        // type.
        Assert.Throws<ResultValidationException>(() => validator.Validate(new Gartenia.ESales.ApiConnector.Models.Catalog.Wastetype { UnitId = null }));
    }
}
