/*
 * Exception used by the resolver. Its factory methods build the message around the type's short
 * Name, either for an unregistered required service or for an unmatched constructor.
 */
namespace Gartenia.Util.Servicing
{
	public class ServiceResolverException : Exception
	{
		public ServiceResolverException(string message)
			: base(message)
		{
		}

		public static ServiceResolverException ForUnregisteredRequiredServiceRequested<T>()
		{
			return new ServiceResolverException("Could not resolve " + typeof(T).Name + " service, no matching service registered");
		}

		public static ServiceResolverException ForNoMatchingCtorFound(Type type)
		{
			return new ServiceResolverException("Could not find any " + type.Name + " constructor matching the specified parameters");
		}
	}
}
