/*
 * Keeps one process-wide registration per interface type and builds instances from it on request.
 * Each Register method replaces any earlier entry for the interface, which also drops a cached
 * singleton. RegisterInstance stores an entry whose instance is already present. ResolveOptional
 * returns default and ResolveRequired throws when nothing is registered. Both hand the entry to
 * ResolveService, which constructs the implementing type by reflection and caches the result for
 * singletons.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;

namespace Gartenia.Util.Servicing
{
	public class ServiceResolver
	{
		internal static readonly ConcurrentDictionary<Type, Service> services = new();

		public static void RegisterSingleton<TInterface, TImplementation>(params object[] ctorParams) where TImplementation : TInterface
		{
			RemoveExistingServiceForInterface<TInterface>();
			services[typeof(TInterface)] = new Service(ServiceLifetime.Singleton, typeof(TInterface), typeof(TImplementation))
			{
				CtorParams = ctorParams
			};
		}

		public static void RegisterTransient<TInterface, TImplementation>(params object[] ctorParams) where TImplementation : TInterface
		{
			RemoveExistingServiceForInterface<TInterface>();
			services[typeof(TInterface)] = new Service(ServiceLifetime.Transient, typeof(TInterface), typeof(TImplementation))
			{
				CtorParams = ctorParams
			};
		}

		public static void RegisterInstance<TInterface>(TInterface instance)
		{
			RemoveExistingServiceForInterface<TInterface>();
			// A null instance throws here, since its runtime type is read to fill
			// ImplementingType.
			services[typeof(TInterface)] = new Service(ServiceLifetime.Singleton, typeof(TInterface), instance!.GetType())
			{
				Instance = instance
			};
		}

		public static TInterface? ResolveOptional<TInterface>(params object[] ctorParams)
		{
			if (!services.TryGetValue(typeof(TInterface), out var service))
			{
				return default;
			}
			return ResolveService<TInterface>(service, ctorParams);
		}

		public static TInterface ResolveRequired<TInterface>(params object[] ctorParams)
		{
			if (!services.TryGetValue(typeof(TInterface), out var service))
			{
				throw ServiceResolverException.ForUnregisteredRequiredServiceRequested<TInterface>();
			}
			return ResolveService<TInterface>(service, ctorParams);
		}

		/// <summary>
		/// A stored instance wins over any passed ctorParams. Arguments passed here replace the
		/// registered ones only when at least one is given. The registration is locked, so
		/// concurrent first resolutions of a singleton create it once.
		/// </summary>
		internal static TInterface ResolveService<TInterface>(Service service, params object[] ctorParams)
		{
			lock (service)
			{
				if (service.Instance != null)
				{
					return (TInterface)service.Instance;
				}
				// Registered with ("a"), resolving with no arguments uses ("a"), while resolving
				// with (5) uses (5) alone.
				var parameters = ctorParams.Length > 0 ? ctorParams : service.CtorParams;
				object instance;
				try
				{
					// The constructor is chosen from the runtime types of the arguments.
					// OptionalParamBinding lets a constructor whose trailing parameters are
					// optional match a shorter argument list.
					instance = Activator.CreateInstance(service.ImplementingType, BindingFlags.Public | BindingFlags.Instance | BindingFlags.CreateInstance | BindingFlags.OptionalParamBinding,
						null, parameters, CultureInfo.CurrentCulture)!;
				}
				catch (MissingMethodException)
				{
					// Only a missing constructor is translated; exceptions thrown inside the
					// constructor propagate as Activator raises them.
					throw ServiceResolverException.ForNoMatchingCtorFound(service.ImplementingType);
				}
				if (service.Lifetime == ServiceLifetime.Singleton)
				{
					service.Instance = instance;
				}
				return (TInterface)instance;
			}
		}

		private static void RemoveExistingServiceForInterface<TInterface>()
		{
			services.TryRemove(typeof(TInterface), out _);
		}
	}
}
