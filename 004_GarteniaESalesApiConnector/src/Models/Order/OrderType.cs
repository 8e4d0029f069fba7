using Gartenia.ESales.ApiConnector.Models.Catalog;
using Gartenia.ESales.ApiConnector.Protocols.Json;
using Newtonsoft.Json;

namespace Gartenia.ESales.ApiConnector.Models.Order;

[JsonConverter(typeof(SelectedPropertyWriteConverter), "id")]
public class OrderType : Catalog.OrderType
{
	public override int GetHashCode()
	{
		// Only Code is hashed: equal order types may differ in Id or ErpId, and Name and AvalId are
		// not compared.
		return HashCode.Combine(Code);
	}

	public override OrderType Clone()
	{
		return new OrderType()
		{
			Id = Id,
			ErpId = ErpId,
			AvalId = AvalId,
			Code = Code,
			Name = Name
		};
	}
}
