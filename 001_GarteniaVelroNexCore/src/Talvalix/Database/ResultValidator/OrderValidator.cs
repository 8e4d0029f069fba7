/*
 * Checks an order built from Talvalix data for the portal references it needs and throws a
 * ResultValidationException on the first check that fails. The message names the delivery note
 * number from ErpId and comes with a hint in German. Validate runs five checks in a fixed order:
 * customer, delivery address, order type, product, product unit. Every check treats a null id and
 * any id below 1 as missing.
 */
using Gartenia.ESales.ApiConnector.Models.Order;
using Gartenia.VelroNex.Core.Talvalix.Api;

namespace Gartenia.VelroNex.Core.Talvalix.Database.ResultValidator;

/// <summary>
///     Orders validator.
/// </summary>
public class OrderValidator : IResultValidator<Order>
{
    /// <summary>
    ///     Validates the order instance.
    /// </summary>
    /// <param name="order">Order instance to validate.</param>
    /// <exception cref="ResultValidationException">When invalid.</exception>
    public void Validate(Order order)
    {
        // The call order decides which message appears when several references are missing at
        // once, since the first failure ends validation.
        ValidateCustomerId(order);
        ValidateDeliveryAddressId(order);
        ValidateOrderTypeId(order);
        ValidateProductId(order);
        ValidateProductUnitId(order);
    }

    /// <summary>
    ///     Validates customer id.
    /// </summary>
    /// <param name="order">Order instance.</param>
    /// <exception cref="Gartenia.VelroNex.Core.Talvalix.Database.ResultValidationException">When invalid.</exception>
    private static void ValidateCustomerId(Order order)
    {
        // For example, CustomerId 0 or null throws and 1 passes.
        if (order.CustomerId is null or < 1)
        {
            throw new ResultValidationException(
                message: $"Für den Auftrag mit der Lieferscheinnummer '{order.ErpId}' konnte kein referenzierter Kunde im Portal gefunden werden.",
                hint: "Schalten Sie den zugehörigen Kunden entweder für das Portal frei oder speichern Sie diesen in Talvalix erneut, um die Übertragung auszulösen und versichern Sie sich anschließend, dass keine Übertragunsprobleme beim Kundendatentransfer auftraten."
            );
        }
    }

    /// <summary>
    ///     Validates delivery address id.
    /// </summary>
    /// <param name="order">Order instance.</param>
    /// <exception cref="Gartenia.VelroNex.Core.Talvalix.Database.ResultValidationException">When invalid.</exception>
    private static void ValidateDeliveryAddressId(Order order)
    {
        // The null-conditional access turns a missing DeliveryAddress into a null id, so a missing
        // address throws this validation error instead of a NullReferenceException.
        if (order.DeliveryAddress?.Id is null or < 1)
        {
            throw new ResultValidationException(
                message: $"Für den Auftrag mit der Lieferscheinnummer '{order.ErpId}' konnte kein referenzierter Lieferort im Portal gefunden werden.",
                hint: "Speichern Sie den Lieferort des zugehörigen Kunden in Talvalix erneut, um die Übertragung auszulösen und versichern Sie sich anschließend, dass keine Übertragunsprobleme beim Kundendaten- und Adressdatentransfer auftraten."
            );
        }
    }

    /// <summary>
    ///     Validates order type id.
    /// </summary>
    /// <param name="order">Order instance.</param>
    /// <exception cref="Gartenia.VelroNex.Core.Talvalix.Database.ResultValidationException">When invalid.</exception>
    private static void ValidateOrderTypeId(Order order)
    {
        // A missing OrderType is caught the same way, because its id then reads as null.
        if (order.OrderType?.Id is null or < 1)
        {
            throw new ResultValidationException(
                message: $"Für den Auftrag mit der Lieferscheinnummer '{order.ErpId}' konnte keine referenzierte Auftragsart im Portal gefunden werden.",
                hint: "Stellen Sie sicher, dass alle Auftragsarten aus Talvalix mit dem Portal synchronisiert wurden. Führen Sie dazu einmalig die Stammdatenübertragung aus."
            );
        }
    }

    /// <summary>
    ///     Validates product id.
    /// </summary>
    /// <param name="order">Order instance.</param>
    /// <exception cref="Gartenia.VelroNex.Core.Talvalix.Database.ResultValidationException">When invalid.</exception>
    private static void ValidateProductId(Order order)
    {
        // A product is required only for Pickup orders. The pattern applies to order.Product?.Id,
        // so a Pickup order with no Product or with Product.Id 0 throws, while any other service
        // type passes even without a product.
        if (order.ServiceType is OrderServiceType.Pickup && order.Product?.Id is null or < 1)
        {
            throw new ResultValidationException(
                message: $"Für den Auftrag mit der Lieferscheinnummer '{order.ErpId}' konnte kein referenziertes Material im Portal gefunden werden.",
                hint: "Stellen Sie sicher, dass alle Sorten aus Talvalix mit dem Portal synchronisiert wurden. Führen Sie dazu einmalig die Stammdatenübertragung aus."
            );
        }
    }

    /// <summary>
    ///     Validates product unit id.
    /// </summary>
    /// <param name="order">Order instance.</param>
    /// <exception cref="Gartenia.VelroNex.Core.Talvalix.Database.ResultValidationException">When invalid.</exception>
    private static void ValidateProductUnitId(Order order)
    {
        // The unit is checked only when the product has an id, whatever the service type. For
        // example, Product.Id 7 with UnitId null or 0 throws, and an order with no Product skips
        // this check. Product.Id 0 also counts as present here, so a non-Pickup order with that id
        // still needs a unit id of at least 1.
        if (order.Product?.Id is not null && order.Product?.UnitId is null or < 1)
        {
            throw new ResultValidationException(
                message: $"Für den Auftrag mit der Lieferscheinnummer '{order.ErpId}' konnte keine referenzierte Produkt-Einheit im Portal gefunden werden.",
                hint: "Stellen Sie sicher, dass alle Einheiten aus Talvalix mit dem Portal synchronisiert wurden. Hinterlegen Sie dazu in Talvalix an jeder Einheit die im Portal befindliche AvaL-ID und führen Sie anschließend die Stammdatenübertragung aus."
            );
        }
    }
}
