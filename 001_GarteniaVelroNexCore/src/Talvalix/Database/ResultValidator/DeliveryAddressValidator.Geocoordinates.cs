using Gartenia.ESales.ApiConnector.Models.Address;

namespace Gartenia.VelroNex.Core.Talvalix.Database.ResultValidator;

public partial class DeliveryAddressValidator
{
    /// <summary>
    ///     An address is located by its coordinates alone when it has both, each within its range,
    ///     and they are not the unset point 0/0.
    /// </summary>
    /// <param name="address">Delivery address instance.</param>
    private static bool HasFullyQualifiedGeocoordinates(DeliveryAddress address)
    {
        return address is { Latitude: >= -90 and <= 90, Longitude: >= -180 and <= 180 }
               && (address.Latitude != 0 || address.Longitude != 0);
    }
}
