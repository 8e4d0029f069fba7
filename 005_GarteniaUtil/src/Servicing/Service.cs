/*
 * Holds one registration: its lifetime, the interface it answers, the type to construct, default
 * constructor arguments (empty unless set) and any cached instance.
 */
namespace Gartenia.Util.Servicing
{
	internal class Service
	{
		public ServiceLifetime Lifetime { get; set; }

		public Type InterfaceType { get; set; }

		public Type ImplementingType { get; set; }

		public object[] CtorParams { get; set; }

		public object? Instance { get; set; }

		public Service(ServiceLifetime lifetime, Type interfaceType, Type implementingType)
		{
			Lifetime = lifetime;
			InterfaceType = interfaceType;
			ImplementingType = implementingType;
			CtorParams = Array.Empty<object>();
		}
	}
}
