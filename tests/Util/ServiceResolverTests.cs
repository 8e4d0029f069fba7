/*
 * Tests the ServiceResolver registration kinds. A transient is built anew on each resolve, with
 * the given or the registered arguments. A singleton keeps its first instance. An unregistered
 * service resolves to null when optional and throws when required.
 */
using Gartenia.Util.Servicing;

namespace Gartenia.VelroNex.Tests.Util;

public class ServiceResolverTests
{
    public interface INamed { string Name { get; } }

    public interface ISingleNamed : INamed { }

    public class Named(string name, int count = 1) : ISingleNamed
    {
        public string Name { get; } = name + count;
    }

    [Fact]
    public void TransientsAreBuiltAnewWithTheGivenOrRegisteredArguments()
    {
        ServiceResolver.RegisterTransient<INamed, Named>("registered");

        Assert.Equal("registered1", ServiceResolver.ResolveRequired<INamed>().Name);
        // Given arguments replace the registered ones, including the optional count, so the name
        // becomes given2.
        Assert.Equal("given2", ServiceResolver.ResolveRequired<INamed>("given", 2).Name);
        Assert.NotSame(ServiceResolver.ResolveRequired<INamed>(), ServiceResolver.ResolveRequired<INamed>());
        // Named has no constructor taking a single int, so resolving with 42 throws.
        Assert.Throws<ServiceResolverException>(() => ServiceResolver.ResolveRequired<INamed>(42));
    }

    [Fact]
    public void ASingletonKeepsItsFirstInstanceAndUnregisteredServicesAreOptional()
    {
        ServiceResolver.RegisterSingleton<ISingleNamed, Named>("first");

        var first = ServiceResolver.ResolveRequired<ISingleNamed>();

        // Once the singleton exists, the argument "second" is ignored and the first instance comes
        // back.
        Assert.Same(first, ServiceResolver.ResolveRequired<ISingleNamed>("second"));
        Assert.Null(ServiceResolver.ResolveOptional<IDisposable>());
        Assert.Throws<ServiceResolverException>(() => ServiceResolver.ResolveRequired<IDisposable>());
    }
}
