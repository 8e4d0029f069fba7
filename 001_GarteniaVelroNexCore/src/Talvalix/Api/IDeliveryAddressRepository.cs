using Gartenia.ESales.ApiConnector.Models.Address;

namespace Gartenia.VelroNex.Core.Talvalix.Api;

/// <summary>
/// ERP repository for delivery addresses; it adds nothing to IRepository.
/// </summary>
public interface IDeliveryAddressRepository : IRepository<DeliveryAddress>
{
}
