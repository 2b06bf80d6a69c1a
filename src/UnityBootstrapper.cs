/*
 * Creates a container, loads the Unity configuration from the application config file, and adds
 * the array-resolution override extension.
 */
using Microsoft.Practices.Unity;
using Microsoft.Practices.Unity.Configuration;

namespace RenmeVio.Infrastructure.EntLib.Unity
{
    public static class UnityBootstrapper
    {
        public static IUnityContainer Bootstrap()
        {
            return new UnityContainer().LoadConfiguration().AddNewExtension<ArrayResolutionStrategyOverridingUnityExtension>();
        }
    }
}
