/*
 * Checks a delivery address built from Talvalix data and throws a ResultValidationException with a
 * German message and hint on the first rule that fails. Validate checks the customer reference
 * before the postal fields, so an address that lacks both a customer and a street reports only the
 * customer problem. Street, postal code and city are checked only when
 * HasFullyQualifiedGeocoordinates returns false for the address.
 */
using Gartenia.ESales.ApiConnector.Models.Address;
using Gartenia.VelroNex.Core.Talvalix.Api;

namespace Gartenia.VelroNex.Core.Talvalix.Database.ResultValidator;

/// <summary>
///     Addresses and coordinates validator.
/// </summary>
public partial class DeliveryAddressValidator : IResultValidator<DeliveryAddress>
{
    /// <summary>
    ///     Validates the address instance.
    /// </summary>
    /// <param name="address">Address instance to validate.</param>
    /// <exception cref="ResultValidationException">When invalid.</exception>
    public void Validate(DeliveryAddress address)
    {
        // Runs first, so a missing customer is reported even when the postal fields are incomplete
        // too.
        ValidateCustomerId(address);
        ValidateRequiredProperties(address);
    }

    /// <summary>
    ///     Validates customer id.
    /// </summary>
    /// <param name="address">Delivery address instance.</param>
    /// <exception cref="Gartenia.VelroNex.Core.Talvalix.Database.ResultValidationException">When invalid.</exception>
    private static void ValidateCustomerId(DeliveryAddress address)
    {
        // The pattern rejects a missing id and any id below 1 alike: CustomerId null or 0 throws,
        // 1 passes.
        if (address.CustomerId is null or < 1)
        {
            throw new ResultValidationException(
                message: $"Für den Lieferort mit der Bezeichnung '{address.Name}' konnte kein referenzierter Kunde im Portal gefunden werden.",
                hint: "Speichern Sie den zugehörigen Kunden in Talvalix erneut, um die Übertragung auszulösen und versichern Sie sich anschließend, dass keine Übertragunsprobleme beim Kundendatentransfer auftraten."
            );
        }
    }

    /// <summary>
    ///     Validate the required properties of a delivery address.
    /// </summary>
    /// <param name="address">Delivery address instance to validate.</param>
    /// <exception cref="ResultValidationException">When invalid.</exception>
    private static void ValidateRequiredProperties(DeliveryAddress address)
    {
        // With coordinates that pass HasFullyQualifiedGeocoordinates, an address passes even with
        // empty street, postal code and city.
        if (!HasFullyQualifiedGeocoordinates(address))
        {
            // IsNullOrWhiteSpace treats a value of only spaces the same as null or empty.
            if (string.IsNullOrWhiteSpace(address.Street))
            {
                throw new ResultValidationException(
                    message: $"Am Lieferort mit der Bezeichnung '{address.Name}' fehlt die Straßenbezeichnung.",
                    hint: "Hinterlegen Sie eine gültige Straßenbezeichnung oder entfernen Sie gegebenenfalls unvollständige Lieferorte aus Talvalix.");
            }

            // The fields are checked in the order street, postal code, city, and only the first
            // missing one is reported.
            if (string.IsNullOrWhiteSpace(address.ZipCode))
            {
                throw new ResultValidationException(
                    message: $"Am Lieferort mit der Bezeichnung '{address.Name}' fehlt die Postleitzahl.",
                    hint: "Hinterlegen Sie eine gültige Postleitzahl oder entfernen Sie gegebenenfalls unvollständige Lieferorte aus Talvalix.");
            }

            if (string.IsNullOrWhiteSpace(address.City))
            {
                throw new ResultValidationException(
                    message: $"Am Lieferort mit der Bezeichnung '{address.Name}' fehlt der Ort.",
                    hint: "Hinterlegen Sie einen gültigen Ort oder entfernen Sie gegebenenfalls unvollständige Lieferorte aus Talvalix.");
            }
        }
    }
}
