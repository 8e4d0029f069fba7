namespace Gartenia.Util.Events
{
	/// <summary>
	/// Calls the handlers synchronously on the signaling thread. Handlers may be registered from
	/// any thread, also while events are signaled.
	/// </summary>
	public class EventDispatcher<TEvent> : IEventDispatcher<TEvent> where TEvent : Event
	{
		private readonly object lockObj = new();

		private List<(Func<TEvent, bool> Filter, Action<TEvent> Handler)> handlers = new();

		public void Signal(TEvent evnt)
		{
			List<(Func<TEvent, bool> Filter, Action<TEvent> Handler)> currentHandlers;
			lock (lockObj)
			{
				currentHandlers = handlers;
			}
			foreach (var (filter, handler) in currentHandlers)
			{
				if (evnt is ICancelableEvent { Canceled: true })
				{
					return;
				}
				if (filter(evnt))
				{
					handler(evnt);
				}
			}
		}

		public void RegisterUnfilteredHandler(Action<TEvent> handler)
		{
			RegisterFilteredHandler(_ => true, handler);
		}

		public void RegisterFilteredHandler(Func<TEvent, bool> filter, Action<TEvent> handler)
		{
			lock (lockObj)
			{
				// Replaced rather than changed, so a running Signal keeps its own list.
				handlers = [.. handlers, (filter, handler)];
			}
		}
	}
}
