/*
 * Sets up a per-resolve lifetime before each build and stores the built object in that key's
 * persistent lifetime policy afterwards.
 */
using Microsoft.Practices.ObjectBuilder2;
using Microsoft.Practices.Unity;

namespace RenmeVio.Infrastructure.EntLib.Unity
{
    public class PerResolveSingletonStrategy : BuilderStrategy
    {
        public override void PreBuildUp(IBuilderContext context)
        {
            // Context.Policies holds the policies for the current build, so this manager applies
            // only within this build.
            context.Policies.Set<ILifetimePolicy>(new PerResolveLifetimeManager(), context.BuildKey);
        }

        public override void PostBuildUp(IBuilderContext context)
        {
            // The lookup goes to PersistentPolicies, not the per-build policy set above.
            context.PersistentPolicies.Get<ILifetimePolicy>(context.BuildKey).SetValue(context.Existing);
        }
    }
}
