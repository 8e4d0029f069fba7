namespace Gartenia.Util.Events
{
	/// <summary>
	/// An event that carries the time it happened.
	/// </summary>
	public interface ITimedEvent
	{
		DateTime DateTime { get; }
	}
}
