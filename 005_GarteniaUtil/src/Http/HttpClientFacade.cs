namespace Gartenia.Util.Http
{
	/// <summary>
	/// The HTTP client the connectors send their requests through.
	/// </summary>
	public class HttpClientFacade : HttpClient
	{
		public HttpClientFacade(HttpMessageHandler handler)
			: base(handler)
		{
		}
	}
}
