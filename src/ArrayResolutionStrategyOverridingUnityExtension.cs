/*
 * Adds a strategy at the pre-creation build stage, so requests for one-dimensional arrays are
 * built by SameContextArrayResolutionStrategy.
 */
using Microsoft.Practices.Unity;
using Microsoft.Practices.Unity.ObjectBuilder;

namespace RenmeVio.Infrastructure.EntLib.Unity
{
    public class ArrayResolutionStrategyOverridingUnityExtension : UnityContainerExtension
    {
        protected override void Initialize()
        {
            Context.Strategies.AddNew<SameContextArrayResolutionStrategy>(UnityBuildStage.PreCreation);
        }
    }
}
