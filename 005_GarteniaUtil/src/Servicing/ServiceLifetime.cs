namespace Gartenia.Util.Servicing
{
	/// <summary>
	/// Singleton registrations keep the first instance they create; transient ones create a new
	/// instance on each resolution.
	/// </summary>
	internal enum ServiceLifetime
	{
		Singleton,
		Transient
	}
}
