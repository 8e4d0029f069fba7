namespace Gartenia.Util.Events
{
	/// <summary>
	/// An event a handler can cancel; a dispatcher hands a canceled event to no further handler.
	/// </summary>
	public interface ICancelableEvent
	{
		bool Canceled { get; }

		void Cancel();
	}
}
