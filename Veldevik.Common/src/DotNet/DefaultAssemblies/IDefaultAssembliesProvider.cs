using Veldevik.Common.Projects.DotNet;

namespace Veldevik.Common.DotNet.DefaultAssemblies
{
    /// <summary>
    /// Provides the assemblies that code of a technology references by default, and the folders
    /// that hold the reference assemblies of a target framework.
    /// </summary>
    public interface IDefaultAssembliesProvider
    {
        /// <summary>
        /// Gets the assemblies referenced by default.
        /// </summary>
        /// <param name="technology">The development technology.</param>
        /// <param name="targetFramework">The target framework, or <see langword="null"/> for the
        /// provider's own.</param>
        /// <param name="minimal"><see langword="true"/> to get only the minimal set
        /// (see <see cref="MinimalDotNetCoreDependenciesService"/>).</param>
        /// <returns>File names, such as "System.dll", for the .NET Framework, whose folder the
        /// caller chooses; full paths for .NET.</returns>
        string[] GetDefaultAssemblies(TechnologyEnvironment technology, TargetFramework targetFramework, bool minimal);

        /// <summary>
        /// Gets the folders that hold the reference assemblies of a target framework.
        /// </summary>
        /// <param name="targetFramework">The target framework, or <see langword="null"/> for the
        /// provider's own.</param>
        /// <returns>The folders that exist.</returns>
        string[] GetReferencePaths(TargetFramework targetFramework);
    }
}
