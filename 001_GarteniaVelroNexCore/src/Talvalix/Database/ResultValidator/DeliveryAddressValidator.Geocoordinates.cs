using Gartenia.ESales.ApiConnector.Models.Address;

namespace Gartenia.VelroNex.Core.Talvalix.Database.ResultValidator;

public partial class DeliveryAddressValidator
{
    /// <summary>
    ///     An address is located by its coordinates alone when it has both of them.
    /// </summary>
    /// <param name="address">Delivery address instance.</param>
    private static bool HasFullyQualifiedGeocoordinates(DeliveryAddress address)
    {
        return address is { Latitude: not null, Longitude: not null };
    }
}
