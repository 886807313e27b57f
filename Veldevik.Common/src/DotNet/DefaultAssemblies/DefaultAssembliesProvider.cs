using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Veldevik.Common.Projects.DotNet;

namespace Veldevik.Common.DotNet.DefaultAssemblies
{
    /// <summary>
    /// Provides the default assemblies of a target framework: a fixed list for the .NET
    /// Framework, found in its reference assemblies folder, and the whole shared framework
    /// (with the desktop one for Windows Forms and WPF) of the .NET SDK's reference packs for .NET.
    /// </summary>
    public class DefaultAssembliesProvider : IDefaultAssembliesProvider
    {
        private static readonly string[] FrameworkAssemblies =
        {
            "mscorlib.dll", "System.dll", "System.Core.dll", "System.Data.dll",
            "System.Data.DataSetExtensions.dll", "System.Drawing.dll", "System.Net.Http.dll",
            "System.Numerics.dll", "System.Runtime.Serialization.dll", "System.Xml.dll",
            "System.Xml.Linq.dll", "Microsoft.CSharp.dll", "netstandard.dll", "System.Runtime.dll",
        };

        private static readonly string[] WinFormsAssemblies =
        {
            "System.Windows.Forms.dll",
        };

        private static readonly string[] WpfAssemblies =
        {
            "WindowsBase.dll", "PresentationCore.dll", "PresentationFramework.dll", "System.Xaml.dll",
        };

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultAssembliesProvider"/> class.
        /// </summary>
        /// <param name="targetFramework">The target framework.</param>
        public DefaultAssembliesProvider(TargetFramework targetFramework)
        {
            TargetFramework = targetFramework;
        }

        /// <summary>
        /// Gets the target framework of the provider.
        /// </summary>
        public TargetFramework TargetFramework { get; }

        /// <inheritdoc/>
        public virtual string[] GetDefaultAssemblies(TechnologyEnvironment technology,
            TargetFramework targetFramework, bool minimal)
        {
            var framework = targetFramework ?? TargetFramework;
            IEnumerable<string> result;
            if (framework.IsNetFramework)
            {
                // The .NET Framework has no .NET Core set: DotNetCore gets the Windows Forms set,
                // which Mono runs on every platform. Native gets Windows Forms and WPF.
                result = FrameworkAssemblies;
                if (technology != TechnologyEnvironment.WPF)
                    result = result.Concat(WinFormsAssemblies);
                if (technology == TechnologyEnvironment.WPF || technology == TechnologyEnvironment.Native)
                    result = result.Concat(WpfAssemblies);
            }
            else
            {
                result = GetNetReferencePaths(framework, technology != TechnologyEnvironment.DotNetCore)
                    .SelectMany(x => Directory.GetFiles(x, "*.dll"))
                    .GroupBy(Path.GetFileName, StringComparer.OrdinalIgnoreCase).Select(x => x.First());
            }

            var assemblies = result.ToArray();
            return minimal ? MinimalDotNetCoreDependenciesService.GetReferences(assemblies, technology).ToArray()
                : assemblies;
        }

        /// <inheritdoc/>
        public virtual string[] GetReferencePaths(TargetFramework targetFramework)
        {
            var framework = targetFramework ?? TargetFramework;
            if (!framework.IsNetFramework)
                return GetNetReferencePaths(framework, true);
            Enum.TryParse("Framework" + framework.Version.ToString().Replace(".", string.Empty),
                out TargetNETFrameworkVersion version);
            var path = AssemblyReferenceResolver.GetPathToDotNetFrameworkReferenceAssemblies(version);
            return Directory.Exists(path) ? new[] { path } : new string[0];
        }

        /// <summary>
        /// Gets the reference folders of the .NET shared framework, and of the desktop one when
        /// <paramref name="desktop"/> is set, from the packs folder of the .NET installation.
        /// The version that matches the framework is taken, else the highest installed.
        /// </summary>
        private static string[] GetNetReferencePaths(TargetFramework framework, bool desktop)
        {
            var root = new[]
            {
                Environment.GetEnvironmentVariable("DOTNET_ROOT"),
                Consts.IsWindows ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "dotnet") : null,
                "/usr/share/dotnet", "/usr/lib/dotnet", "/usr/local/share/dotnet",
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".dotnet"),
            }.FirstOrDefault(x => !string.IsNullOrEmpty(x) && Directory.Exists(Path.Combine(x, "packs")));
            if (root == null)
                return new string[0];
            var packs = desktop ? new[] { "Microsoft.NETCore.App.Ref", "Microsoft.WindowsDesktop.App.Ref" }
                : new[] { "Microsoft.NETCore.App.Ref" };
            var version = string.Format("{0}.{1}", framework.Version.Major, framework.Version.Minor);
            var result = new List<string>();
            foreach (var pack in packs)
            {
                var dir = SelectFolder(Path.Combine(root, "packs", pack), version + ".");
                dir = dir == null ? null : SelectFolder(Path.Combine(dir, "ref"), "net" + version);
                if (dir != null)
                    result.Add(dir);
            }

            return result.ToArray();
        }

        private static string SelectFolder(string path, string prefix)
        {
            if (!Directory.Exists(path))
                return null;
            var dirs = Directory.GetDirectories(path)
                .OrderByDescending(x => Version.TryParse(Path.GetFileName(x).TrimStart('n', 'e', 't').Split('-')[0],
                    out var v) ? v : new Version()).ToList();
            return dirs.FirstOrDefault(x => Path.GetFileName(x).StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                ?? dirs.FirstOrDefault();
        }
    }
}
