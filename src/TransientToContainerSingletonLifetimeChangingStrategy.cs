/*
 * Before each build, a transient lifetime policy for the build key is replaced with a
 * HierarchicalLifetimeManager, so one instance is then kept per container.
 */
using Microsoft.Practices.ObjectBuilder2;
using Microsoft.Practices.Unity;

namespace RenmeVio.Infrastructure.EntLib.Unity
{
    public class TransientToContainerSingletonLifetimeChangingStrategy : BuilderStrategy
    {
        public override void PreBuildUp(IBuilderContext context)
        {
            var lifetimePolicy = context.PersistentPolicies.Get<ILifetimePolicy>(context.BuildKey);

            if (lifetimePolicy is TransientLifetimeManager)
            {
                var newLifetimePolicy = new HierarchicalLifetimeManager();
                context.PersistentPolicies.Set<ILifetimePolicy>(newLifetimePolicy, context.BuildKey);
                // Adding the manager to the lifetime container means instances it holds are
                // disposed with the container.
                context.Lifetime.Add(newLifetimePolicy);
            }
        }
    }
}
