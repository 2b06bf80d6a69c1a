/*
 * Adds TransientToContainerSingletonLifetimeChangingStrategy to the lifetime build stage, so
 * transient registrations become per-container when they are first built.
 */
using Microsoft.Practices.Unity;
using Microsoft.Practices.Unity.ObjectBuilder;

namespace RenmeVio.Infrastructure.EntLib.Unity
{
    public class TransientToContainerSingletonLifetimeChangingUnityExtension : UnityContainerExtension
    {
        protected override void Initialize()
        {
            Context.Strategies.AddNew<TransientToContainerSingletonLifetimeChangingStrategy>(UnityBuildStage.Lifetime);
        }
    }
}
