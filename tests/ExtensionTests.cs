/*
 * Checks what the bootstrapper and three container extensions add to resolution, comparing
 * resolved objects by reference. The array test expects one element per distinct registration
 * name, a closed generic element from an open registration, and one Shared object across all
 * elements of a resolve. The lifetime tests expect sharing inside one resolve only, registered
 * lifetimes kept, and default transient objects turned into container singletons that the
 * container disposes.
 */
using System;
using Microsoft.Practices.Unity;
using RenmeVio.Infrastructure.EntLib.Unity;
using Xunit;

namespace Tests
{
    public interface IPart { }
    public class Shared : IDisposable
    {
        public bool Disposed;
        public void Dispose() { Disposed = true; }
    }
    public class UsesShared(Shared first, Shared second) : IPart
    {
        public Shared First = first, Second = second;
    }
    public class Repo<T> { }

    public class ExtensionTests
    {
        private static T Resolve<T>(IUnityContainer container, string name = null) => (T)container.Resolve(typeof(T), name);

        [Fact]
        public void BootstrapResolvesEveryConfiguredName()
        {
            // LoadConfiguration reads the file named by APP_CONFIG_FILE before falling back to the
            // entry assembly's config, so this points it at the test assembly's file.
            AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", typeof(ExtensionTests).Assembly.Location + ".config");
            var parts = Resolve<IPart[]>(UnityBootstrapper.Bootstrap());
            Assert.Equal(2, parts.Length);
        }

        [Fact]
        public void ArrayHoldsOneElementPerNameBuiltInOneResolve()
        {
            var container = new UnityContainer().AddNewExtension<PerResolveSingletonUnityExtension>().AddNewExtension<ArrayResolutionStrategyOverridingUnityExtension>();
            Assert.Empty(Resolve<IPart[]>(container));
            // Four registrations over three names, null, a and b, so the array resolved next is
            // expected to hold three elements, the repeated a counted once.
            foreach (var name in new[] { null, "a", "a", "b" }) container.RegisterType(typeof(IPart), typeof(UsesShared), name, null);
            container.RegisterType(typeof(Repo<>), typeof(Repo<>), "open", null);
            var parts = Resolve<IPart[]>(container);
            Assert.Equal(3, parts.Length);
            // The first element's First and the third element's Second are the same object, so
            // Shared is built once for the whole array resolve.
            Assert.Same(((UsesShared)parts[0]).First, ((UsesShared)parts[2]).Second);
            Assert.Single(Resolve<Repo<int>[]>(container));
        }

        [Fact]
        public void PerResolveSharesWithinOneResolveAndFeedsRegisteredLifetime()
        {
            var container = new UnityContainer().AddNewExtension<PerResolveSingletonUnityExtension>()
                .RegisterType(typeof(Shared), typeof(Shared), "kept", new HierarchicalLifetimeManager());
            var first = Resolve<UsesShared>(container);
            Assert.Same(first.First, first.Second);
            Assert.NotSame(first.First, Resolve<UsesShared>(container).First);
            Assert.Same(Resolve<Shared>(container, "kept"), Resolve<Shared>(container, "kept"));
        }

        [Fact]
        public void TransientBecomesContainerSingletonOtherLifetimesStay()
        {
            var container = new UnityContainer().AddNewExtension<TransientToContainerSingletonLifetimeChangingUnityExtension>()
                .RegisterType(typeof(Shared), typeof(Shared), "other", new PerResolveLifetimeManager());
            var shared = Resolve<Shared>(container);
            Assert.Same(shared, Resolve<Shared>(container));
            var other = Resolve<Shared>(container, "other");
            container.Dispose();
            Assert.True(shared.Disposed);
            Assert.False(other.Disposed);
        }
    }
}
