using Gartenia.ESales.ApiConnector.Models.Catalog;
using Gartenia.ESales.ApiConnector.Protocols.Json;
using Newtonsoft.Json;

namespace Gartenia.ESales.ApiConnector.Models.Order;

[JsonConverter(typeof(SelectedPropertyWriteConverter), "id")]
public class OrderType : Catalog.OrderType
{
	public override int GetHashCode()
	{
		// Code is combined twice; this only weights it, so instances equal by their fields still
		// hash alike.
		return HashCode.Combine(Code, Id, ErpId, Code, Name, AvalId);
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
