namespace Gartenia.Util.Logging
{
	/// <summary>
	/// Levels ordered by severity, one bit each, so they compare with &lt; and &gt; and combine into
	/// filters such as All. The upper-case and long names are aliases of the plain names. They are
	/// declared before the plain names, which is what makes ToString give the plain name.
	/// </summary>
	[Flags]
	public enum LogLevel
	{
		DEBUG = Debug,
		INFO = Info,
		Information = Info,
		Warn = Warning,
		WARN = Warning,
		ERROR = Error,
		Exception = Error,
		Fatal = Critical,

		Verbose = 1,
		Debug = 2,
		Info = 4,
		Warning = 8,
		Error = 16,
		Critical = 32,
		Alert = 64,
		All = Verbose | Debug | Info | Warning | Error | Critical | Alert,
	}
}
