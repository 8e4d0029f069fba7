/*
 * Carries one raised log record whose properties are fixed at creation through init setters, with
 * the timestamp passed in by the caller. Only the canceled flag can change later: Cancel sets it,
 * and nothing clears it.
 */
using Gartenia.Util.Events;

namespace Gartenia.Util.Logging
{
    public class LogEvent : Event, ITimedEvent, ICancelableEvent
	{
		public LogLevel Level { get; init; } = LogLevel.Debug;

		public string Module { get; init; } = "";

		public string Message { get; init; } = "";

		public Dictionary<string, string> Context { get; init; } = new Dictionary<string, string>();

		public DateTime DateTime => dateTime;

		private bool canceled;

		public bool Canceled => canceled;

		public bool IsReportable { get; init; }

		public string ReportHint { get; init; } = "";


		private readonly DateTime dateTime;

		public LogEvent(string sender, DateTime dateTime)
			: base(sender)
		{
			this.dateTime = dateTime;
		}

		public void Cancel()
		{
			canceled = true;
		}
	}
}
