namespace Gartenia.Util.Events
{
	/// <summary>
	/// Hands each signaled event to the registered handlers, in the order they were registered.
	/// </summary>
	public interface IEventDispatcher<TEvent> where TEvent : Event
	{
		void Signal(TEvent evnt);

		void RegisterUnfilteredHandler(Action<TEvent> handler);

		/// <summary>
		/// The handler gets only the events its filter passes.
		/// </summary>
		void RegisterFilteredHandler(Func<TEvent, bool> filter, Action<TEvent> handler);
	}
}
