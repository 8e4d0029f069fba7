/*
 * Builds log events fluently. From captures the sender type's name and the current UTC time. The
 * chained setters each change this Log and return it, and Raise or RaiseNow turns the collected
 * fields into a new LogEvent. Per-log context pairs come from With, while process-wide pairs set
 * through the static methods are copied into every event raised afterwards. Level starts at Debug
 * and the text fields start empty, so unset parts still yield a complete event.
 */
using Gartenia.Util.Events;

namespace Gartenia.Util.Logging
{
    public class Log
	{
		protected readonly string sender;

		protected readonly DateTime dateTime;

		protected bool isReportable;

		protected LogLevel level = LogLevel.Debug;

		protected string module = "";

		protected string message = "";

		protected string reportHint = "";

		protected readonly Dictionary<string, string> context = new Dictionary<string, string>();

		/// <summary>
		/// Static and shared by every Log and every thread, so each access locks it. It is merged
		/// into each event at raise time.
		/// </summary>
		protected static readonly Dictionary<string, string> globalContext = new Dictionary<string, string>();

		protected Log(Type sender)
		{
			this.sender = sender.ToString();
			dateTime = DateTime.UtcNow;
		}

		public static void SetGlobalContext(string key, string value)
		{
			lock (globalContext)
			{
				if (value == null)
				{
					// Monitor locks are reentrant, so calling UnsetGlobalContext while this thread
					// already holds the lock does not deadlock.
					UnsetGlobalContext(key);
				}
				else if (globalContext.ContainsKey(key))
				{
					globalContext[key] = value;
				}
				else
				{
					globalContext.Add(key, value);
				}
			}
		}

		public static void UnsetGlobalContext(string key)
		{
			lock (globalContext)
			{
				if (globalContext.ContainsKey(key))
				{
					globalContext.Remove(key);
				}
			}
		}

		public static Log From(Type sender)
		{
			return new Log(sender);
		}

		public Log As(LogLevel level)
		{
			this.level = level;
			return this;
		}

		public Log Concerning(string module)
		{
			this.module = module;
			return this;
		}

		public Log AsReportable()
		{
			isReportable = true;
			return this;
		}

		public Log AsReportableWith(string hint)
		{
			isReportable = true;
			reportHint = hint;
			return this;
		}

		public Log Stating(string message)
		{
			this.message = message;
			return this;
		}

		public Log With(string key, string value)
		{
			// Adding the same key twice to one Log throws, since Add never overwrites.
			context.Add(key, value ?? "<?>");
			return this;
		}

		public Log With(string key, int? value)
		{
			context.Add(key, value.HasValue ? value.Value.ToString() : "<?>");
			return this;
		}

		public LogEvent Raise()
		{
			Dictionary<string, string> dictionary;
			// Copying under the lock keeps a concurrent SetGlobalContext from changing the
			// dictionary while it is enumerated. A key present in both maps makes ToDictionary
			// throw.
			lock (globalContext)
				dictionary = context.Concat(globalContext).ToDictionary();
			return new LogEvent(sender, dateTime)
			{
				Level = level,
				Module = module,
				Message = message,
				Context = dictionary,
				IsReportable = isReportable,
				ReportHint = reportHint
			};
		}

		/*will raise event with current time instead of time at construction*/
		public LogEvent RaiseNow()
		{
			Dictionary<string, string> dictionary;
			lock (globalContext)
				dictionary = context.Concat(globalContext).ToDictionary();
			return new LogEvent(sender, DateTime.UtcNow)
			{
				Level = level,
				Module = module,
				Message = message,
				Context = dictionary,
				IsReportable = isReportable,
				ReportHint = reportHint
			};
		}
	}
}
