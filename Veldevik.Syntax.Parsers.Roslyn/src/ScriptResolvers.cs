/*
 * Resolvers for a script compilation's assembly references and loaded source files.
 * ScriptReferenceResolver passes each reference to an AssemblyReferenceResolver built from the
 * same search paths, framework path and base directory. Its equality is defined on the base
 * directory and search paths. ScriptSourceFileResolver checks the virtual solution before opening
 * a resolved source file from disk.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using Veldevik.Common;
using Veldevik.Common.Projects.DotNet;
using Microsoft.CodeAnalysis;
using Veldevik.Syntax.Parsers.Roslyn;

namespace Veldevik.Syntax.Parsers.Roslyn
{
    /// <summary>
    /// Implements resolving assembly references for C# script documents.
    /// </summary>
    class ScriptReferenceResolver : MetadataReferenceResolver
    {
        private string baseDirectory;

        private IList<string> searchPaths;

        private AssemblyReferenceResolver resolver;

        public ScriptReferenceResolver(IList<string> searchPaths,
            string frameworkPath, string baseDirectory)
        {
            this.baseDirectory = baseDirectory;
            this.searchPaths = searchPaths;

            resolver = new AssemblyReferenceResolver(searchPaths, frameworkPath, baseDirectory);
        }

        public string BaseDirectory { get => baseDirectory; }
        public IList<string> SearchPaths { get => searchPaths; }

        /// <summary>
        /// Hashes the base directory ignoring case, with null treated as empty, and combines that
        /// with the order-sensitive hash of the search paths.
        /// </summary>
        public override int GetHashCode()
        {
            return ListExtension.CombineHash(
                System.StringComparer.OrdinalIgnoreCase.GetHashCode(baseDirectory ?? string.Empty),
                searchPaths.GetHashValues());
        }

        /// <summary>
        /// Base directories are compared ignoring case, while search paths must match in order and
        /// case.
        /// </summary>
        public override bool Equals(object other)
        {
            var o = other as ScriptReferenceResolver;

            return o != null &&
                string.Compare(o.BaseDirectory, BaseDirectory, true) == 0 &&
                o.SearchPaths.EqualsTo(SearchPaths, false);
        }

        /// <summary>
        /// A non-empty path gives one reference created with assembly properties, whatever
        /// properties were passed in. No match gives an empty array rather than an error.
        /// </summary>
        public override ImmutableArray<PortableExecutableReference> ResolveReference(
            string reference, string baseFilePath, MetadataReferenceProperties properties)
        {
            var res = resolver.ResolveReference(reference, baseFilePath, true, (TargetFramework)null);

            if (!string.IsNullOrEmpty(res))
                return ImmutableArray.Create(
                    MetadataReference.CreateFromFile(res, MetadataReferenceProperties.Assembly));

            return ImmutableArray.Create<PortableExecutableReference>();
        }
    }

    /// <summary>
    /// Implements search in a virtual solution (see <see cref="IRoslynSolution"/>)
    /// and opening documents placed in the virtual solution when resolving a source file reference
    /// specified from a loaded source file.
    /// </summary>
    class ScriptSourceFileResolver : SourceFileResolver
    {
        private IRoslynSolution solution;

        public ScriptSourceFileResolver(IRoslynSolution solution,
            IEnumerable<string> searchPaths,
            string baseDirectory)
            : base(searchPaths, baseDirectory)
        {
            this.solution = solution;
        }

        /// <summary>
        /// The file system is skipped only when embedded script documents are processed and the
        /// solution holds a document at the resolved path.
        /// </summary>
        public override Stream OpenRead(string resolvedPath)
        {
            if (ParserConsts.ProcessEmbeddedScriptDocuments)
            {
                var doc = solution.FindDocument(resolvedPath, null);

                if (doc != null)
                {
                    // Create a "fake" stream because we use overload of Microsoft.CodeAnalysis.Document
                    // class in other places.

                    return new MemoryStream();
                }
            }

            return base.OpenRead(resolvedPath);
        }
    }
}
