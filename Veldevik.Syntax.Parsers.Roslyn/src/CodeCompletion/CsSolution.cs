/*
 * Sets up a Roslyn workspace solution for C# in either regular or script mode, supplying the
 * C#-specific pieces the base solution asks for: project info, compilation and parse options, the
 * MEF host, namespace registration and #load detection. The SourceKind chosen at construction
 * decides most branches. Regular code gets a plain library compilation, with namespaces added
 * through a generated document of global usings. Script code gets #load and reference resolvers,
 * with namespaces set as compilation-option usings. The composition host is cached in a static
 * field shared by every instance, and the two default solutions are created lazily on first
 * access.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Veldevik.Common;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CodeActions;
using Microsoft.CodeAnalysis.Completion;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Formatting;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Diagnostics;
using Microsoft.CodeAnalysis.FindSymbols;
using Microsoft.CodeAnalysis.QuickInfo;
using Microsoft.CodeAnalysis.Rename;
using Microsoft.CodeAnalysis.SignatureHelp;
using Microsoft.CodeAnalysis.Text;

namespace Veldevik.Syntax.Parsers.Roslyn.CodeCompletion
{
    /// <summary>
    /// Represents a Roslyn solution for C#.
    /// </summary>
    public class CsSolution : RoslynSolution
    {
        /// <summary>
        /// Shared by all instances; built on the first GetRoslynCompositionHost call and returned
        /// unchanged afterwards, so the Features assemblies are loaded at most once after a
        /// successful build.
        /// </summary>
        static Microsoft.CodeAnalysis.Host.Mef.MefHostServices compositionHost;
        /// <summary>
        /// Created on first read of DefaultSolution; one instance per source kind, kept for the
        /// life of the process.
        /// </summary>
        static CsSolution defaultSolution;
        static CsSolution defaultScriptSolution;

        public CsSolution(SourceCodeKind sourceKind = SourceCodeKind.Regular, Type globalType = null)
            : base(sourceKind, globalType)
        {
            var forClasses = CSharpFormattingOptions.IndentBlock;
        }

        /// <summary>
        /// Gets a default <see cref="CsSolution"/> that uses <see cref="SourceCodeKind.Regular"/>.
        /// </summary>
        public static CsSolution DefaultSolution
        {
            // The first read constructs the solution, and every later read returns that same
            // object.
            get
            {
                if (defaultSolution == null)
                    defaultSolution = new CsSolution(SourceCodeKind.Regular);
                return defaultSolution;
            }
        }

        /// <summary>
        /// Gets a default <see cref="CsSolution"/> that uses <see cref="SourceCodeKind.Script"/>.
        /// </summary>
        public static CsSolution DefaultScriptSolution
        {
            get
            {
                if (defaultScriptSolution == null)
                    defaultScriptSolution = new CsSolution(SourceCodeKind.Script);
                return defaultScriptSolution;
            }
        }

        /// <summary>
        /// Delegates to AddProject, so the result is null when no Solution exists yet.
        /// </summary>
        public override ProjectId CreateDefaultProject()
        {
            return AddProject("CsProject", null);
        }

        /// <summary>
        /// A fresh ProjectId is made on each call, so two calls with the same name give two
        /// distinct projects. The project is marked as a submission exactly when ScriptGlobalsType
        /// is non-null, with that type as the host object type.
        /// </summary>
        public override ProjectInfo CreateProjectInfo(string projectName, string projectPath)
        {
            var projectId = ProjectId.CreateNewId();

            // Create the project info with the default options.
            return ProjectInfo.Create(
                        projectId,
                        VersionStamp.Default,
                        projectName,
                        projectName,
                        "C#",
                        filePath: projectPath,
                        compilationOptions: GetCompilationOptions(projectId),
                        parseOptions: GetParserOptions(projectId),
                        isSubmission: ScriptGlobalsType != null,
                        hostObjectType: ScriptGlobalsType);
        }

        /// <summary>
        /// Returns null without building anything when there is no Solution; otherwise builds the
        /// info and hands it to the ProjectInfo overload.
        /// </summary>
        public override ProjectId AddProject(string projectName, string projectPath)
        {
            if (Solution == null)
                return null;
            var projectInfo = CreateProjectInfo(projectName, projectPath);
            return AddProject(projectInfo);
        }

        /// <summary>
        /// The base registration runs first, so it has already happened even when the project
        /// lookup below fails and false is returned. The given list replaces any earlier set rather
        /// than merging with it: registering {"System","System.Linq"} and then {"System.Text"}
        /// leaves only System.Text.
        /// </summary>
        public override bool RegisterNamespaces(
            string[] nameSpaces,
            ProjectId projectId = null,
            string rootNamespace = null)
        {
            base.RegisterNamespaces(nameSpaces, projectId, rootNamespace);

            var project = GetProjectOrDefault(projectId);

            if (project == null)
                return false;

            if (SourceKind == SourceCodeKind.Regular)
            {
                // https://stackoverflow.com/questions/67942146/implicit-usings-doesnt-seem-to-work-on-c-sharp-scripts

                // name of of file we create with global using directives.
                const string globalUsingFileName = "__globalusing.g.cs";

                // Reusing the document found by name means repeated calls rewrite its text instead
                // of adding a second global-using file.
                var doc = FindDocument(globalUsingFileName, projectId);

                if (doc == null)
                {
                    var newDocumentId = DocumentId.CreateNewId(project.Id);
                    ApplySolutionChanges(
                        (s) => s.AddDocument(
                            newDocumentId,
                            globalUsingFileName,
                            SourceText.From(
                                GenerateStaticUsing(nameSpaces),
                                Encoding.UTF8,
                                SourceHashAlgorithm.Sha1)));
                }
                else
                {
                    ApplySolutionChanges(
                            (s) => s.WithDocumentText(
                                doc.Id,
                                SourceText.From(
                                    GenerateStaticUsing(nameSpaces),
                                    Encoding.UTF8,
                                    SourceHashAlgorithm.Sha1)));
                }
            }
            else
            {
                // The options are rebuilt through GetCompilationOptions rather than read from the
                // project, and WithUsings replaces their using list with nameSpaces.
                var options = GetCompilationOptions(project.Id) as CSharpCompilationOptions;

                ApplySolutionChanges(
                    (s) => s.WithProjectCompilationOptions(
                        project.Id,
                        options.WithUsings(nameSpaces)));
            }

            Update();

            return true;
        }

        protected override string GetLanguage()
        {
            return "C#";
        }

        /// <summary>
        /// Emits one line per namespace, for example ["System","System.Linq"] gives "global using
        /// global::System;\n" followed by "global using global::System.Linq;\n". An empty array
        /// yields an empty string.
        /// </summary>
        protected virtual string GenerateStaticUsing(string[] namespaces)
        {
            StringBuilder b = new StringBuilder();
            foreach (var ns in namespaces)
            {
                // see https://stackoverflow.com/questions/67942146/implicit-usings-doesnt-seem-to-work-on-c-sharp-scripts
                // needs global using with "global::" before each namespace.
                b.Append(string.Format("global using global::{0};\n", ns));
            }

            return b.ToString();
        }

        /// <summary>
        /// Walks the tree for #load directives, resolves each one, and checks whether fileName is
        /// among the resolved paths.
        /// </summary>
        protected override bool IsScriptFileReferenced(SyntaxNode root, string fileName)
        {
            var visitor = new LoadDirectiveVisitor(this);
            return visitor.IsFileReferenced(root, fileName);
        }

        /// <summary>
        /// Regular mode builds a library compilation with unsafe code disallowed and no resolvers.
        /// Script mode adds a source resolver over ScriptSearchPaths for #load and a metadata
        /// resolver over AssemblySearchPaths, FrameworkPath and BaseDirectory for #r.
        /// </summary>
        protected override CompilationOptions GetCompilationOptions(
            ProjectId projectId)
        {
            if (SourceKind == SourceCodeKind.Regular)
            {
                return new CSharpCompilationOptions(
                    outputKind: OutputKind.DynamicallyLinkedLibrary,
                    allowUnsafe: false);
            }
            else
            {
                // compile typed code
                var sourceResolver = new ScriptSourceFileResolver(
                    this,
                    ScriptSearchPaths,
                    null);

                var referenceResolver = new ScriptReferenceResolver(
                                        AssemblySearchPaths,
                                        FrameworkPath,
                                        BaseDirectory);

                // Create compilation options.
                return new CSharpCompilationOptions(
                    outputKind: OutputKind.DynamicallyLinkedLibrary,
                    allowUnsafe: false,
                    sourceReferenceResolver: sourceResolver,
                    metadataReferenceResolver: referenceResolver);
            }
        }

        /// <summary>
        /// Parse kind follows SourceKind, and the preprocessor symbols come from the project's
        /// conditionals through the overridable GetPreprocessorSymbols.
        /// </summary>
        protected override ParseOptions GetParserOptions(
            ProjectId projectId)
        {
            var conditionals = GetConditionals(projectId);
            var result = CSharpParseOptions.Default
                .WithKind(SourceKind)
                .WithPreprocessorSymbols(GetPreprocessorSymbols(conditionals));

            var languageVersionText = GetLanguageVersion(projectId);
            // A language version is applied only when the text is non-blank and
            // LanguageVersionFacts.TryParse accepts it (for example "latest"); otherwise Roslyn's
            // default version stays in place.
            if (!string.IsNullOrWhiteSpace(languageVersionText))
            {
                if (Microsoft.CodeAnalysis.CSharp.LanguageVersionFacts
                    .TryParse(languageVersionText, out var languageVersion))
                    result = result.WithLanguageVersion(languageVersion);
            }

            return result;
        }

        /// <summary>
        /// Hook for derived classes; by default the conditionals pass through unchanged.
        /// </summary>
        protected virtual IList<string> GetPreprocessorSymbols(string[] conditionals)
        {
            return conditionals;
        }

        /// <summary>
        /// With no debugger attached the method returns at once and the exception is dropped.
        /// Otherwise, known missing-assembly cases are reported through ErrorHandler with a
        /// reference hint, and anything else is rethrown.
        /// </summary>
        protected override void HandleException(Exception exception)
        {
            if (!System.Diagnostics.Debugger.IsAttached)
                return;

            if (exception is FileNotFoundException)
            {
                string s = ((FileNotFoundException)exception).FileName;

                // ToLower makes the ".features" match case-insensitive, so either Features
                // assembly name triggers the hint.
                if (s.ToLower().Contains(".features"))
                {
                    string msg = exception.Message;

                    msg += "\r\nPlease consider adding reference to Microsoft.CodeAnalysis.Features.dll and Microsoft.CodeAnalysis.CSharp.Features.dll to your project";
                    msg += "\r\nor installing Veldevik.Studio.RoslynDependencies NuGet package.";

                    Common.ErrorHandler.Error(msg, null);
                    return;
                }
            }

            // Source holds the name of the assembly that threw, so this matches failures raised
            // inside the Workspaces assembly.
            if (exception.Source == "Microsoft.CodeAnalysis.Workspaces")
            {
                string msg = exception.Message;

                msg += "\r\nPlease consider adding reference to Microsoft.CodeAnalysis.CSparp.Workspaces.dll to your project.";

                Common.ErrorHandler.Error(msg, null);
                return;
            }

            throw exception;
        }

        protected override Microsoft.CodeAnalysis.Host.Mef.MefHostServices GetRoslynCompositionHost()
        {
            if (compositionHost != null)
                return compositionHost;

            // Starts from Roslyn's default MEF assemblies; the two Features assemblies are
            // appended only if both load.
            IEnumerable<Assembly> assemblies = Microsoft.CodeAnalysis.Host.Mef.MefHostServices.DefaultAssemblies;

            try
            {
                // Assembly.Load runs while the array is built, before Concat, so a load failure
                // leaves assemblies at the defaults.
                assemblies = assemblies.Concat(new[] { Assembly.Load("Microsoft.CodeAnalysis.Features"), Assembly.Load("Microsoft.CodeAnalysis.CSharp.Features") });
            } catch (Exception e)
            {
                // If HandleException returns, the host is built from the default assemblies alone;
                // if it rethrows, compositionHost stays null and the next call tries again.
                HandleException(e);
            }

            compositionHost = Microsoft.CodeAnalysis.Host.Mef.MefHostServices.Create(assemblies);

            return compositionHost;
        }

        /// <summary>
        /// StructuredTrivia depth is required so the walker descends into directive trivia, where
        /// #load directives live.
        /// </summary>
        class LoadDirectiveVisitor : CSharpSyntaxWalker
        {
            /// <summary>
            /// Created once per visitor from the solution's ScriptSearchPaths, with a null base
            /// path.
            /// </summary>
            private ScriptSourceFileResolver sourceResolver;

            private IRoslynSolution solution;
            /// <summary>
            /// Reused across calls and cleared at the start of each IsFileReferenced, so results
            /// never carry over between trees.
            /// </summary>
            private IList<string> files = new List<string>();

            public LoadDirectiveVisitor(IRoslynSolution solution)
                : base(Microsoft.CodeAnalysis.SyntaxWalkerDepth.StructuredTrivia)
            {
                this.solution = solution;

                sourceResolver = new ScriptSourceFileResolver(solution, solution.ScriptSearchPaths, null);
            }

            /// <summary>
            /// Comparison is against the strings the resolver returned, so fileName must be in the
            /// same form the resolver produces, ignoring case.
            /// </summary>
            public bool IsFileReferenced(SyntaxNode node, string fileName)
            {
                files.Clear();
                // Visit the nodes and identify #load directives.
                Visit(node);

                return files.Contains(fileName, Microsoft.CodeAnalysis.CaseInsensitiveComparison.Comparer);
            }

            public override void VisitLoadDirectiveTrivia(LoadDirectiveTriviaSyntax node)
            {
                // ValueText gives the unquoted path as written in the directive.
                var path = node.File.ValueText;

                // Directives whose path cannot be resolved are skipped and never counted as
                // references.
                if (ResolveFile(ref path))
                    files.Add(path);

                // The base call keeps the walk going past this directive.
                base.VisitLoadDirectiveTrivia(node);
            }

            /// <summary>
            /// fileName is replaced only when the resolver returns a non-empty result; a null or
            /// empty result leaves it unchanged and returns false.
            /// </summary>
            private bool ResolveFile(ref string fileName)
            {
                string resolved = sourceResolver.ResolveReference(fileName, null);

                if (!string.IsNullOrEmpty(resolved))
                {
                    fileName = resolved;
                    return true;
                }

                return false;
            }
        }
    }
}
