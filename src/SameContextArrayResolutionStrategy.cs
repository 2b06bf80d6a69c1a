/*
 * Builds one-dimensional arrays by resolving each named registration of the element type through
 * the current build context. PreBuildUp closes the private generic ResolveArray over the element
 * type and calls it through a delegate. It then marks the build complete. ResolveArray filters the
 * container's registrations by type and builds one element for each distinct name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Practices.ObjectBuilder2;
using Microsoft.Practices.Unity;

namespace RenmeVio.Infrastructure.EntLib.Unity
{
    public class SameContextArrayResolutionStrategy : BuilderStrategy
    {
        /// <summary>
        /// Lookup is by the literal name "ResolveArray", so renaming that method breaks it.
        /// </summary>
        private static readonly MethodInfo GenericResolveArrayMethod = typeof(SameContextArrayResolutionStrategy).GetMethod("ResolveArray", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);

        public override void PreBuildUp(IBuilderContext context)
        {
            Type buildType = context.BuildKey.Type;
            // For int[,] the rank is 2, so the build falls through to the other strategies.
            if (buildType.IsArray && buildType.GetArrayRank() == 1)
            {
                Type arrayElementType = buildType.GetElementType();
                MethodInfo resolveArrayMethod = GenericResolveArrayMethod.MakeGenericMethod(arrayElementType);
                var resolver = (ArrayResolver)Delegate.CreateDelegate(typeof(ArrayResolver), resolveArrayMethod);
                context.Existing = resolver(context);
                // Marks the build as done, so later stages do not create the array again.
                context.BuildComplete = true;
            }
        }

        private delegate object ArrayResolver(IBuilderContext context);

        private static object ResolveArray<T>(IBuilderContext context)
        {
            IUnityContainer container = context.NewBuildUp<IUnityContainer>();
            IEnumerable<ContainerRegistration> registrations = container.Registrations;

            if (typeof(T).IsGenericType)
            {
                // For a closed generic such as IHandler<Foo>, registrations of the open IHandler<>
                // also count.
                registrations = registrations.Where(registration => registration.RegisteredType == typeof(T) || registration.RegisteredType == typeof(T).GetGenericTypeDefinition());
            }
            else
            {
                registrations = registrations.Where(registration => registration.RegisteredType == typeof(T));
            }

            // Distinct keeps one element per name. An unnamed registration contributes a null
            // name, which builds the default.
            var names = registrations.Select(registration => registration.Name).Distinct().ToList();
            // ToArray over IEnumerable<T> yields a T[], matching the requested array type.
            return names.Select(name => context.NewBuildUp<T>(name)).ToArray();
        }
    }
}
