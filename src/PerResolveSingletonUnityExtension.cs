/*
 * Adds PerResolveSingletonStrategy to the container's lifetime build stage, so its pre- and
 * post-build steps run during resolution.
 */
using Microsoft.Practices.Unity;
using Microsoft.Practices.Unity.ObjectBuilder;

namespace RenmeVio.Infrastructure.EntLib.Unity
{
    public class PerResolveSingletonUnityExtension : UnityContainerExtension
    {
        protected override void Initialize()
        {
            Context.Strategies.AddNew<PerResolveSingletonStrategy>(UnityBuildStage.Lifetime);
        }
    }
}
