/*
 * Models an order API reply whose "result" object holds one position's data under "position_data",
 * typed by TPosition, for Newtonsoft.Json mapping.
 */
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;

namespace Gartenia.ESales.ApiConnector.Protocols.OrderApi;

[ExcludeFromCodeCoverage]
public class PositionDataResponse<TPosition> : ApiResponse
{
	[JsonProperty("result")]
	public required PositionDataResponseResult<TPosition> Result { get; set; }
}

[ExcludeFromCodeCoverage]
public class PositionDataResponseResult<TPosition> : IApiResponseResult
{
	/// <summary>
	/// Being required, Position must be set whenever this result is created in code.
	/// </summary>
	[JsonProperty("position_data")]
	public required TPosition Position { get; set; }
}
