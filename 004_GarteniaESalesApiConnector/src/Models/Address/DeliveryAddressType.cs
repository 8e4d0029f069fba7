namespace Gartenia.ESales.ApiConnector.Models.Address;

/// <summary>
/// The type of a <see cref="DeliveryAddress"/>
/// </summary>
public enum DeliveryAddressType
{
    /// <summary>
    /// Only the member order fixes the numeric value, so reordering changes it.
    /// </summary>
    Public,
    Private,
    CONTAINER_WITH_PARKING_POSITION,
    CURB_SIDE_CONTAINER,
}
