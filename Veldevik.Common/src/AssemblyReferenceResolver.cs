using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Veldevik.Common.DotNet;
using Veldevik.Common.DotNet.DefaultAssemblies;
using Veldevik.Common.Projects.DotNet;

namespace Veldevik.Common
{
    /// <summary>
    /// Resolves assembly references, given as an assembly name, a file name, a path or a
    /// "nuget:" package reference, to the file to reference.
    /// </summary>
    public class AssemblyReferenceResolver
    {
        private readonly IList<string> searchPaths;
        private readonly string frameworkPath;
        private readonly string baseDirectory;

        /// <summary>
        /// Initializes a new instance of the <see cref="AssemblyReferenceResolver"/> class.
        /// </summary>
        /// <param name="searchPaths">The folders searched for assemblies, in order. The
        /// "Facades" subfolder of each one is searched too.</param>
        /// <param name="frameworkPath">The folder of the framework reference assemblies, searched
        /// after <paramref name="searchPaths"/>, or <see langword="null"/>.</param>
        /// <param name="baseDirectory">The folder that relative paths and names are resolved
        /// against last, or <see langword="null"/>.</param>
        public AssemblyReferenceResolver(IList<string> searchPaths, string frameworkPath, string baseDirectory)
        {
            this.searchPaths = searchPaths ?? new string[0];
            this.frameworkPath = frameworkPath;
            this.baseDirectory = baseDirectory;
        }

        /// <summary>
        /// Resolves an assembly name, such as "System.Windows.Forms" or
        /// "System, Version=4.0.0.0, Culture=neutral", a file name, a path or a "nuget:"
        /// reference to a file.
        /// </summary>
        /// <param name="name">The assembly to resolve.</param>
        /// <param name="provider">The provider whose reference folders of the target framework
        /// are searched: before the search paths when <paramref name="targetFramework"/> is
        /// given, after them otherwise.</param>
        /// <param name="targetFramework">The target framework, or <see langword="null"/> for
        /// the framework the process runs on.</param>
        /// <param name="searchLoadedAssemblies"><see langword="true"/> to fall back to the file of
        /// an assembly of that name loaded in the current application domain.</param>
        /// <returns>The full path of the file, or <see langword="null"/> if it is not found.</returns>
        public string ResolveAssemblyName(string name, IDefaultAssembliesProvider provider,
            TargetFramework targetFramework, bool searchLoadedAssemblies)
        {
            return Resolve(name, null, provider, targetFramework, searchLoadedAssemblies);
        }

        /// <summary>
        /// Resolves a reference of a source file, such as a "#r" directive of a script; a
        /// relative path is resolved against the folder of <paramref name="baseFilePath"/> first.
        /// </summary>
        /// <param name="reference">The reference to resolve.</param>
        /// <param name="baseFilePath">The path of the file that holds the reference, or
        /// <see langword="null"/>.</param>
        /// <param name="searchLoadedAssemblies"><see langword="true"/> to fall back to the file of
        /// an assembly of that name loaded in the current application domain.</param>
        /// <param name="targetFramework">The target framework, or <see langword="null"/> for
        /// the framework the process runs on.</param>
        /// <returns>The full path of the file, or <see langword="null"/> if it is not found.</returns>
        public string ResolveReference(string reference, string baseFilePath, bool searchLoadedAssemblies,
            TargetFramework targetFramework)
        {
            var provider = targetFramework != null
                ? DefaultAssembliesProviderFactory.CreateDefaultAssembliesProvider(targetFramework) : null;
            var directory = string.IsNullOrEmpty(baseFilePath) ? null : Path.GetDirectoryName(baseFilePath);
            return Resolve(reference, directory, provider, targetFramework, searchLoadedAssemblies);
        }

        /// <summary>
        /// Gets the folder of the .NET Framework reference assemblies of the given version: the
        /// Windows "Reference Assemblies" folder, the Microsoft.NETFramework.ReferenceAssemblies
        /// package in the local NuGet package folder (which holds the XML documentation too) or
        /// Mono's "4.x-api" folder, whichever is found first.
        /// </summary>
        /// <param name="version">The version; <see cref="TargetNETFrameworkVersion.Default"/>
        /// takes the highest version found.</param>
        /// <returns>The folder, or the runtime folder if no reference assemblies are found.</returns>
        public static string GetPathToDotNetFrameworkReferenceAssemblies(TargetNETFrameworkVersion version)
        {
            var versions = version != TargetNETFrameworkVersion.Default ? new[] { version }
                : Enum.GetValues(typeof(TargetNETFrameworkVersion)).Cast<TargetNETFrameworkVersion>()
                    .Where(x => x != TargetNETFrameworkVersion.Default).Reverse().ToArray();
            foreach (var item in versions)
            {
                var digits = item.ToString().Substring("Framework".Length);
                var dotted = string.Join(".", digits.ToCharArray());
                foreach (var dir in GetReferenceAssembliesFolders(digits, dotted))
                {
                    if (Directory.Exists(dir))
                        return dir;
                }
            }

            return RuntimeEnvironment.GetRuntimeDirectory();
        }

        private static IEnumerable<string> GetReferenceAssembliesFolders(string digits, string dotted)
        {
            if (Consts.IsWindows)
            {
                yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                    "Reference Assemblies", "Microsoft", "Framework", ".NETFramework", "v" + dotted);
            }

            var package = NuGetReferenceResolver.GetPackageFolder(NuGetReferenceResolver.GetPackagesFolder(),
                "Microsoft.NETFramework.ReferenceAssemblies.net" + digits, null, false);
            if (package != null)
                yield return Path.Combine(package, "build", ".NETFramework", "v" + dotted);
            // Mono keeps them beside its runtime folder, as <prefix>/lib/mono/4.8-api.
            var mono = Type.GetType("Mono.Runtime") != null
                ? Path.GetDirectoryName(Path.GetDirectoryName(typeof(object).Assembly.Location)) : "/usr/lib/mono";
            yield return Path.Combine(mono, dotted + "-api");
        }

        private string Resolve(string name, string directory, IDefaultAssembliesProvider provider,
            TargetFramework targetFramework, bool searchLoadedAssemblies)
        {
            if (string.IsNullOrWhiteSpace(name))
                return null;
            name = name.Trim();
            if (NuGetReferenceResolver.TryParseReference(name, out var id, out _))
            {
                // The package's own assembly is the one named as the package.
                var files = NuGetReferenceResolver.ResolveReferences(
                    (targetFramework ?? TargetFramework.CurrentRuntimeFramework).Moniker, false, false, new[] { name });
                return files.FirstOrDefault(x => string.Equals(Path.GetFileNameWithoutExtension(x), id,
                    StringComparison.OrdinalIgnoreCase)) ?? files.FirstOrDefault();
            }

            if (Path.IsPathRooted(name))
                return File.Exists(name) ? Path.GetFullPath(name) : null;
            // A display name is reduced to its simple name; a name without extension may be a
            // library or a program.
            var simpleName = GetSimpleName(name);
            var fileName = name.Split(',')[0].Trim();
            var fileNames = name.IndexOfAny(new[] { '/', '\\' }) >= 0 || HasAssemblyExtension(fileName)
                ? new[] { fileName } : new[] { fileName + ".dll", fileName + ".exe" };
            var providerPaths = provider?.GetReferencePaths(targetFramework) ?? new string[0];
            var directories = new[] { directory }
                .Concat(targetFramework != null ? providerPaths.Concat(searchPaths) : searchPaths.Concat(providerPaths))
                .Concat(new[] { frameworkPath, baseDirectory })
                .Where(x => !string.IsNullOrEmpty(x))
                .SelectMany(x => new[] { x, Path.Combine(x, "Facades") });
            foreach (var dir in directories)
            {
                foreach (var file in fileNames)
                {
                    var path = Path.Combine(dir, file);
                    if (File.Exists(path))
                        return Path.GetFullPath(path);
                }
            }

            if (searchLoadedAssemblies)
            {
                var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(x => !x.IsDynamic &&
                    !string.IsNullOrEmpty(x.Location) &&
                    string.Equals(x.GetName().Name, simpleName, StringComparison.OrdinalIgnoreCase));
                return assembly?.Location;
            }

            return null;
        }

        /// <summary>
        /// Gets the simple name of an assembly given by display name, file name or path.
        /// </summary>
        internal static string GetSimpleName(string assembly)
        {
            var name = Path.GetFileName(assembly.Split(',')[0].Trim());
            return HasAssemblyExtension(name) ? Path.GetFileNameWithoutExtension(name) : name;
        }

        private static bool HasAssemblyExtension(string name)
        {
            var extension = Path.GetExtension(name);
            return string.Equals(extension, ".dll", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(extension, ".exe", StringComparison.OrdinalIgnoreCase);
        }
    }
}
