using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Veldevik.Common.Projects.DotNet;

namespace Veldevik.Common.DotNet
{
    /// <summary>
    /// Resolves "nuget:" references, such as "nuget:Newtonsoft.Json" or
    /// "nuget:Newtonsoft.Json, 13.0.3", to the assembly files of the package and of the packages
    /// it depends on, taken from the local NuGet package folder.
    /// </summary>
    public static class NuGetReferenceResolver
    {
        /// <summary>
        /// The prefix of a package reference.
        /// </summary>
        public const string Prefix = "nuget:";

        /// <summary>
        /// Resolves package references to assembly files.
        /// </summary>
        /// <param name="moniker">The moniker of the target framework, such as "net48".</param>
        /// <param name="isWpf"><see langword="true"/> to accept assemblies built for Windows
        /// ("-windows" frameworks).</param>
        /// <param name="isMaui"><see langword="true"/> to accept assemblies built for a platform
        /// (Android, iOS, Mac Catalyst, Windows).</param>
        /// <param name="references">The references; those without the "nuget:" prefix are
        /// skipped.</param>
        /// <param name="packagesFolder">The package folder, or <see langword="null"/> for the
        /// NUGET_PACKAGES folder or ~/.nuget/packages.</param>
        /// <returns>Full paths of the assemblies to reference: each package's own assemblies
        /// first, then those of its dependencies.</returns>
        public static IList<string> ResolveReferences(string moniker, bool isWpf, bool isMaui,
            IList<string> references, string packagesFolder = null)
        {
            var result = new List<string>();
            var target = new TargetFramework(moniker);
            var folder = packagesFolder ?? GetPackagesFolder();
            var visited = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var reference in references)
            {
                if (TryParseReference(reference, out var id, out var version))
                    AddPackage(folder, id, version, version != null, target, isWpf, isMaui, visited, result);
            }

            return result;
        }

        /// <summary>
        /// Splits a "nuget:" reference into package id and version.
        /// </summary>
        internal static bool TryParseReference(string reference, out string id, out string version)
        {
            id = version = null;
            if (reference == null || !reference.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase))
                return false;
            var parts = reference.Substring(Prefix.Length).Split(
                new[] { ',', '/', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
                return false;
            id = parts[0];
            version = parts.Length > 1 ? parts[1] : null;
            return true;
        }

        /// <summary>
        /// Gets the local package folder: NUGET_PACKAGES, or .nuget/packages in the user profile.
        /// </summary>
        internal static string GetPackagesFolder()
        {
            var folder = Environment.GetEnvironmentVariable("NUGET_PACKAGES");
            if (!string.IsNullOrEmpty(folder))
                return folder;
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                ".nuget", "packages");
        }

        /// <summary>
        /// Gets the folder of the installed package version: the exact version when
        /// <paramref name="exact"/> is set, else the lowest version not below
        /// <paramref name="version"/> (a version or range such as "[1.2, )"), else the highest,
        /// stable versions before prerelease ones.
        /// </summary>
        internal static string GetPackageFolder(string packagesFolder, string id, string version, bool exact)
        {
            var dir = Path.Combine(packagesFolder, id.ToLowerInvariant());
            if (!Directory.Exists(dir))
                return null;
            if (exact)
            {
                dir = Path.Combine(dir, version.ToLowerInvariant());
                return Directory.Exists(dir) ? dir : null;
            }

            var versions = Directory.GetDirectories(dir)
                .Select(d => new { Dir = d, Version = ParseVersion(Path.GetFileName(d)) })
                .Where(x => x.Version.Item1 != null)
                .OrderByDescending(x => x.Version.Item1).ThenBy(x => x.Version.Item2 != string.Empty)
                .ThenByDescending(x => x.Version.Item2, StringComparer.Ordinal).ToList();
            var min = version == null ? null : ParseVersion(version.Trim('[', '(', ' ').Split(',')[0]).Item1;
            var match = min == null ? null : versions.LastOrDefault(x => x.Version.Item1 >= min && x.Version.Item2.Length == 0)
                ?? versions.LastOrDefault(x => x.Version.Item1 >= min);
            return (match ?? versions.FirstOrDefault())?.Dir;
        }

        private static void AddPackage(string packagesFolder, string id, string version, bool exact,
            TargetFramework target, bool isWpf, bool isMaui, ISet<string> visited, IList<string> result)
        {
            if (!visited.Add(id))
                return;
            var dir = GetPackageFolder(packagesFolder, id, version, exact);
            if (dir == null)
                return;
            // Compile-time assemblies come from ref/ when it fits the target, else from lib/.
            var assemblies = GetFrameworkFolder(Path.Combine(dir, "ref"), target, isWpf, isMaui)
                ?? GetFrameworkFolder(Path.Combine(dir, "lib"), target, isWpf, isMaui);
            if (assemblies != null)
            {
                foreach (var file in Directory.GetFiles(assemblies, "*.dll"))
                {
                    if (!result.Contains(file))
                        result.Add(file);
                }
            }

            var nuspec = Directory.GetFiles(dir, "*.nuspec").FirstOrDefault();
            if (nuspec == null)
                return;
            var dependencies = XDocument.Load(nuspec).Descendants()
                .FirstOrDefault(x => x.Name.LocalName == "dependencies");
            if (dependencies == null)
                return;
            var groups = dependencies.Elements().Where(x => x.Name.LocalName == "group").ToList();
            var group = groups.Count == 0 ? dependencies : SelectBest(groups,
                g => (string)g.Attribute("targetFramework"), target, isWpf, isMaui);
            if (group == null)
                return;
            foreach (var dependency in group.Elements().Where(x => x.Name.LocalName == "dependency"))
            {
                AddPackage(packagesFolder, (string)dependency.Attribute("id"), (string)dependency.Attribute("version"),
                    false, target, isWpf, isMaui, visited, result);
            }
        }

        private static string GetFrameworkFolder(string dir, TargetFramework target, bool isWpf, bool isMaui)
        {
            if (!Directory.Exists(dir))
                return null;
            return SelectBest(Directory.GetDirectories(dir), Path.GetFileName, target, isWpf, isMaui)
                ?? (Directory.GetFiles(dir, "*.dll").Length > 0 ? dir : null);
        }

        /// <summary>
        /// Selects the item whose framework suits the target best: the target's own framework
        /// family before .NET Standard, platform-specific before neutral, higher versions first.
        /// An item without a framework suits every target, after all others.
        /// </summary>
        private static T SelectBest<T>(IEnumerable<T> items, Func<T, string> getFramework,
            TargetFramework target, bool isWpf, bool isMaui) where T : class
        {
            var windows = isWpf || target.Platform.StartsWith("windows");
            return items.Select(x => new { Item = x, Name = getFramework(x) })
                .Select(x => new { x.Item, Framework = string.IsNullOrEmpty(x.Name) ? null : new TargetFramework(x.Name) })
                .Where(x => x.Framework == null || (target.IsCompatibleWith(x.Framework) &&
                    (x.Framework.Platform.Length == 0 || isMaui || (windows && x.Framework.Platform.StartsWith("windows")))))
                .OrderByDescending(x => x.Framework != null)
                .ThenByDescending(x => x.Framework?.Identifier == target.Identifier)
                .ThenByDescending(x => x.Framework?.Platform.Length > 0)
                .ThenByDescending(x => x.Framework?.Version)
                .Select(x => x.Item).FirstOrDefault();
        }

        private static Tuple<Version, string> ParseVersion(string text)
        {
            int dash = text.IndexOf('-');
            var number = dash < 0 ? text : text.Substring(0, dash);
            if (number.IndexOf('.') < 0)
                number += ".0";
            // Missing parts count as zero, so "1.0" and "1.0.0.0" are equal.
            return Tuple.Create(Version.TryParse(number, out var v) ? new Version(v.Major, v.Minor,
                Math.Max(v.Build, 0), Math.Max(v.Revision, 0)) : null,
                dash < 0 ? string.Empty : text.Substring(dash + 1));
        }
    }
}
