using System;
using System.Collections.Generic;
using System.Linq;

namespace Veldevik.Common.DotNet
{
    /// <summary>
    /// Selects the minimal set of assemblies that code for a technology needs to compile
    /// against: the core library and its facades, collections, LINQ, console and tasks, plus the
    /// user interface assemblies of Windows Forms or WPF.
    /// </summary>
    public static class MinimalDotNetCoreDependenciesService
    {
        private static readonly string[] CoreAssemblies =
        {
            "mscorlib", "netstandard", "System.Runtime", "System.Private.CoreLib", "System",
            "System.Core", "System.Collections", "System.Console", "System.Linq",
            "System.Runtime.Extensions", "System.Threading.Tasks",
        };

        private static readonly string[] WinFormsAssemblies =
        {
            "System.Drawing", "System.Drawing.Primitives", "System.ComponentModel.Primitives",
            "System.Windows.Forms", "System.Windows.Forms.Primitives",
        };

        private static readonly string[] WpfAssemblies =
        {
            "WindowsBase", "PresentationCore", "PresentationFramework", "System.Xaml",
        };

        /// <summary>
        /// Gets the assemblies out of <paramref name="assemblies"/> that belong to the minimal
        /// set of <paramref name="technology"/>, in their order.
        /// </summary>
        /// <param name="assemblies">Assembly names, file names or paths.</param>
        /// <param name="technology">The development technology.</param>
        /// <returns>The minimal references.</returns>
        public static IEnumerable<string> GetReferences(string[] assemblies, TechnologyEnvironment technology)
        {
            IEnumerable<string> names = CoreAssemblies;
            if (technology == TechnologyEnvironment.WinForms || technology == TechnologyEnvironment.Native)
                names = names.Concat(WinFormsAssemblies);
            if (technology == TechnologyEnvironment.WPF || technology == TechnologyEnvironment.Native)
                names = names.Concat(WpfAssemblies);
            var set = new HashSet<string>(names, StringComparer.OrdinalIgnoreCase);
            return assemblies.Where(x => set.Contains(AssemblyReferenceResolver.GetSimpleName(x)));
        }
    }
}
