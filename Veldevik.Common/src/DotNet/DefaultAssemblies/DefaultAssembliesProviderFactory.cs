using Veldevik.Common.Projects.DotNet;

namespace Veldevik.Common.DotNet.DefaultAssemblies
{
    /// <summary>
    /// Creates default assemblies providers.
    /// </summary>
    public static class DefaultAssembliesProviderFactory
    {
        /// <summary>
        /// Creates a provider for the framework the process runs on.
        /// </summary>
        public static IDefaultAssembliesProvider CreateDefaultAssembliesProvider()
        {
            return CreateDefaultAssembliesProvider(TargetFramework.CurrentRuntimeFramework);
        }

        /// <summary>
        /// Creates a provider for the given target framework.
        /// </summary>
        /// <param name="targetFramework">The target framework.</param>
        public static IDefaultAssembliesProvider CreateDefaultAssembliesProvider(TargetFramework targetFramework)
        {
            return new DefaultAssembliesProvider(targetFramework);
        }
    }
}
