// A small working stand-in for the Unity 2 container API, which is not served here: only the
// members that src/, tests/ and example/ call, written from those calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Practices.ObjectBuilder2;
using Microsoft.Practices.Unity.ObjectBuilder;

namespace Microsoft.Practices.ObjectBuilder2
{
    public record NamedTypeBuildKey(Type Type, string Name);

    public interface ILifetimePolicy
    {
        object GetValue();
        void SetValue(object newValue);
    }

    public class PolicyList : Dictionary<(Type, object), object>
    {
        public T Get<T>(object buildKey) => (T)this.GetValueOrDefault((typeof(T), buildKey));

        public void Set<T>(T policy, object buildKey) => this[(typeof(T), buildKey)] = policy;
    }

    public interface IBuilderContext
    {
        NamedTypeBuildKey BuildKey { get; }
        object Existing { get; set; }
        bool BuildComplete { get; set; }
        // Of one resolve call, shared by every build in it.
        PolicyList Policies { get; }
        PolicyList PersistentPolicies { get; }
        List<object> Lifetime { get; }
        T NewBuildUp<T>(string name = null);
    }

    public abstract class BuilderStrategy
    {
        public virtual void PreBuildUp(IBuilderContext context) { }

        public virtual void PostBuildUp(IBuilderContext context) { }
    }

    public class StagedStrategyChain : List<(UnityBuildStage Stage, BuilderStrategy Strategy)>
    {
        public void AddNew<T>(UnityBuildStage stage) where T : BuilderStrategy, new() => Add((stage, new T()));
    }
}

namespace Microsoft.Practices.Unity.ObjectBuilder
{
    public enum UnityBuildStage { Lifetime, PreCreation }
}

namespace Microsoft.Practices.Unity
{
    public record ContainerRegistration(Type RegisteredType, string Name, Type MappedToType);

    public class ExtensionContext
    {
        public StagedStrategyChain Strategies { get; } = new();
    }

    public abstract class UnityContainerExtension
    {
        protected ExtensionContext Context { get; private set; }

        internal void InitializeExtension(ExtensionContext context)
        {
            Context = context;
            Initialize();
        }

        protected abstract void Initialize();
    }

    public abstract class LifetimeManager : ILifetimePolicy
    {
        private object value;

        public object GetValue() => value;

        public virtual void SetValue(object newValue) => value = newValue;
    }

    public class TransientLifetimeManager : LifetimeManager
    {
        public override void SetValue(object newValue) { }
    }

    /// <summary>
    /// Keeps whatever value is set and hands it back on later resolve calls too, so here it acts
    /// like a container singleton; Unity's per-resolve manager ignores SetValue and shares an
    /// object only within one resolve.
    /// </summary>
    public class PerResolveLifetimeManager : LifetimeManager { }

    public class HierarchicalLifetimeManager : LifetimeManager, IDisposable
    {
        public void Dispose() => (GetValue() as IDisposable)?.Dispose();
    }

    public interface IUnityContainer : IDisposable
    {
        IEnumerable<ContainerRegistration> Registrations { get; }
        IUnityContainer AddNewExtension<T>() where T : UnityContainerExtension, new();
        IUnityContainer RegisterType(Type from, Type to, string name, LifetimeManager lifetimeManager);
        object Resolve(Type t, string name);
    }

    public class UnityContainer : IUnityContainer
    {
        private readonly List<ContainerRegistration> registrations = new();
        private readonly PolicyList policies = new();
        private readonly List<object> lifetime = new();
        private readonly ExtensionContext extensionContext = new();

        public IEnumerable<ContainerRegistration> Registrations => registrations;

        public IUnityContainer AddNewExtension<T>() where T : UnityContainerExtension, new()
        {
            new T().InitializeExtension(extensionContext);
            return this;
        }

        public IUnityContainer RegisterType(Type from, Type to, string name, LifetimeManager lifetimeManager)
        {
            // Registering the same type and name twice adds a second entry, so Registrations lists
            // both and the later mapping wins; Unity keeps a single registration per type and
            // name.
            registrations.Add(new ContainerRegistration(from, name, to));
            // The manager goes into the policies only and not into the lifetime list, so Dispose
            // never reaches it; Unity also adds a registered lifetime manager to the container's
            // lifetime list.
            if (lifetimeManager != null) policies.Set<ILifetimePolicy>(lifetimeManager, new NamedTypeBuildKey(to, name));
            return this;
        }

        public object Resolve(Type t, string name) => BuildUp(new PolicyList(), t, name);

        /// <summary>
        /// Disposes in the order items were added; Unity's lifetime container disposes them in
        /// reverse order.
        /// </summary>
        public void Dispose() => lifetime.OfType<IDisposable>().ToList().ForEach(disposable => disposable.Dispose());

        private object BuildUp(PolicyList transientPolicies, Type type, string name)
        {
            if (type == typeof(IUnityContainer)) return this;
            var context = new BuilderContext(this, transientPolicies, Map(type, name));
            var existing = context.LifetimePolicy().GetValue();
            if (existing != null) return existing;

            // In stage order, then in the order added; PostBuildUp runs in reverse.
            var ran = new List<BuilderStrategy>();
            foreach (var (_, strategy) in extensionContext.Strategies.OrderBy(entry => entry.Stage))
            {
                if (context.BuildComplete) break;
                ran.Insert(0, strategy);
                strategy.PreBuildUp(context);
            }
            if (!context.BuildComplete)
            {
                var constructor = context.BuildKey.Type.GetConstructors().MaxBy(c => c.GetParameters().Length);
                context.Existing = constructor.Invoke(constructor.GetParameters().Select(p => BuildUp(transientPolicies, p.ParameterType, null)).ToArray());
            }
            ran.ForEach(strategy => strategy.PostBuildUp(context));
            context.LifetimePolicy().SetValue(context.Existing);
            return context.Existing;
        }

        // A closed generic with no mapping of its own uses its open definition's.
        private NamedTypeBuildKey Map(Type type, string name)
        {
            Type mapped = MappedTo(type, name);
            if (mapped == null && type.IsConstructedGenericType)
            {
                mapped = MappedTo(type.GetGenericTypeDefinition(), name)?.MakeGenericType(type.GetGenericArguments());
            }
            return new NamedTypeBuildKey(mapped ?? type, name);
        }

        private Type MappedTo(Type type, string name) => registrations.LastOrDefault(r => r.RegisteredType == type && r.Name == name)?.MappedToType;

        private record BuilderContext(UnityContainer Container, PolicyList Policies, NamedTypeBuildKey BuildKey) : IBuilderContext
        {
            public object Existing { get; set; }
            public bool BuildComplete { get; set; }
            public PolicyList PersistentPolicies => Container.policies;
            public List<object> Lifetime => Container.lifetime;

            public T NewBuildUp<T>(string name = null) => (T)Container.BuildUp(Policies, typeof(T), name);

            internal ILifetimePolicy LifetimePolicy()
            {
                var policy = Policies.Get<ILifetimePolicy>(BuildKey) ?? PersistentPolicies.Get<ILifetimePolicy>(BuildKey);
                if (policy == null) PersistentPolicies.Set(policy = new TransientLifetimeManager(), BuildKey);
                return policy;
            }
        }
    }
}

namespace Microsoft.Practices.Unity.Configuration
{
    public static class UnityContainerExtensions
    {
        // Reads <unity><container><register type="..." mapTo="..." name="..."/>; no mapTo maps a type to itself.
        public static IUnityContainer LoadConfiguration(this IUnityContainer container)
        {
            string file = AppDomain.CurrentDomain.GetData("APP_CONFIG_FILE") as string ?? Assembly.GetEntryAssembly().Location + ".config";
            foreach (var register in XDocument.Load(file).Root.Elements("unity").Elements("container").Elements("register"))
            {
                Type from = Type.GetType((string)register.Attribute("type"), true);
                string mapTo = (string)register.Attribute("mapTo");
                container.RegisterType(from, mapTo == null ? from : Type.GetType(mapTo, true), (string)register.Attribute("name"), null);
            }
            return container;
        }
    }
}
