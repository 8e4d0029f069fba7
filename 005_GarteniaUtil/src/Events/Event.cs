namespace Gartenia.Util.Events
{
	/// <summary>
	/// Base of every event that goes through an event dispatcher; the sender names its origin.
	/// </summary>
	public abstract class Event
	{
		public string Sender { get; }

		protected Event(string sender)
		{
			Sender = sender;
		}
	}
}
