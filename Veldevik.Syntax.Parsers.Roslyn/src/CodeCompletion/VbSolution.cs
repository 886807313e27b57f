/*
 * Supplies the Visual Basic side of a Roslyn-backed code-completion solution, running either as
 * regular source or as script source depending on the kind given at construction. AddProject
 * builds the project info from GetCompilationOptions and GetParserOptions, adds it, then calls
 * RegisterDefaultNamespaces, which goes through RegisterNamespaces to append global imports to the
 * project's compilation options and refresh the solution. Static fields hold one shared MEF
 * composition host and two lazily created default solutions, one regular and one script. A nested
 * syntax walker lets the base class ask whether a script tree's external-source directives resolve
 * to a given file.
 */
namespace Veldevik.Syntax.Parsers.Roslyn.CodeCompletion
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using Veldevik.Common;
    using Veldevik.Common.DotNet.DefaultAssemblies;
    using Veldevik.Common.Projects.DotNet;
    using Microsoft.CodeAnalysis;
    using Microsoft.CodeAnalysis.Host.Mef;
    using Microsoft.CodeAnalysis.VisualBasic;
    using Microsoft.CodeAnalysis.VisualBasic.Syntax;

    /// <summary>
    /// Implements class with context to the code for classes such as
    /// <see cref="ICodeCompletionProvider"/>.
    /// </summary>
    public class VbSolution : RoslynSolution
    {
        /// <summary>
        /// Built on the first GetRoslynCompositionHost call and then shared by every instance of
        /// this class, regular and script alike.
        /// </summary>
        private static Microsoft.CodeAnalysis.Host.Mef.MefHostServices compositionHost;
        private static VbSolution defaultSolution;
        private static VbSolution defaultScriptSolution;

        public VbSolution(SourceCodeKind sourceKind = SourceCodeKind.Regular)
            : base(sourceKind)
        {
        }

        /// <inheritdoc/>
        public static VbSolution DefaultSolution
        {
            get
            {
                // Created on first access and reused after that; a regular-source solution with
                // default settings.
                defaultSolution ??= new VbSolution();
                return defaultSolution;
            }
        }

        /// <inheritdoc/>
        public static VbSolution DefaultScriptSolution
        {
            get
            {
                // Same lazy pattern as DefaultSolution, but the instance parses and compiles as
                // script source.
                defaultScriptSolution ??= new VbSolution(SourceCodeKind.Script);
                return defaultScriptSolution;
            }
        }

        /// <summary>
        /// Adds new namespaces to options and also register them as namespaces that can be
        /// used without using directive (global import).
        /// Creates all objects and project if they are null.
        /// Use this method to simplify code completion for a namespaces.
        /// </summary>
        /// <param name="nameSpaces">Name spaces to add. Should not be null.</param>
        /// <param name="projectId">Project to which apply namespace changes to. If this is
        /// set to null then also set <see cref="RoslynSolution.DefaultProjectId"/> property.
        /// </param>
        /// <param name="rootNamespace">Root namespace. Pass null to skip specifying it.
        /// It can be used to specify the default namespace for all types declared in a Visual Basic project.
        /// </param>
        public override bool RegisterNamespaces(
            string[] nameSpaces, ProjectId? projectId = default, string? rootNamespace = default)
        {
            // The base registration runs first and its result is ignored; the Visual Basic import
            // and root-namespace changes below are layered on top of whatever it applied.
            base.RegisterNamespaces(nameSpaces, projectId, rootNamespace);
            Project? project = GetProjectOrDefault(projectId);
            // An unresolvable project returns false, but only after the base call above has
            // already run.
            if (project == null)
            {
                return false;
            }

            // The null-forgiving uses below rely on the project carrying Visual Basic options, as
            // the options built by GetCompilationOptions in this class do.
            VisualBasicCompilationOptions? newOptions =
                project.CompilationOptions as VisualBasicCompilationOptions;

            IList<GlobalImport>? import = GetGlobalImports(nameSpaces);
            if (import != null)
            {
                // Existing global imports are kept and the new ones appended after them; nothing
                // here removes duplicates, so registering "System" twice lists it twice.
                newOptions = newOptions!.WithGlobalImports(newOptions.GlobalImports.Concat(import));
            }

            if (rootNamespace != null)
            {
                newOptions = newOptions!.WithRootNamespace(rootNamespace);
            }

            // The project's compilation options are replaced as a whole with the rebuilt set.
            ApplySolutionChanges(s => s.WithProjectCompilationOptions(
                project.Id, newOptions!));

            // Refreshes dependent state only after the new options are in the solution.
            Update();
            return true;
        }

        /// <inheritdoc/>
        public override ProjectInfo? CreateProjectInfo(string projectName, string projectPath)
        {
            // Without a solution there is nothing to attach a project to, so null is returned.
            if (Solution == null)
            {
                return null;
            }

            // The new id is handed to both option builders so that per-project conditionals and
            // language version can be looked up under it.
            var projectId = ProjectId.CreateNewId();
            // The project counts as a script submission only when ScriptGlobalsType is set, and
            // that same type becomes its host object type.
            return ProjectInfo.Create(
                projectId,
                VersionStamp.Default,
                projectName,
                projectName,
                "Visual Basic",
                projectPath,
                compilationOptions: GetCompilationOptions(projectId),
                parseOptions: GetParserOptions(projectId),
                isSubmission: ScriptGlobalsType != null,
                hostObjectType: ScriptGlobalsType);
        }

        /// <inheritdoc/>
        public override ProjectId? AddProject(string projectName, string projectPath)
        {
            if (Solution == null)
            {
                return null;
            }

            // The null-forgiving operator relies on the Solution check above, which covers the
            // only null return in this class's CreateProjectInfo.
            ProjectInfo projectInfo =
                CreateProjectInfo(projectName, projectPath)!;
            ProjectId result = AddProject(projectInfo);
            // Namespaces are registered after the add so that RegisterNamespaces can find the
            // project by its id.
            RegisterDefaultNamespaces(result);
            return result;
        }

        /// <inheritdoc/>
        public override ProjectId? CreateDefaultProject()
        {
            // The default project is named "VbProject" and is given no file path.
            return AddProject("VbProject", null!);
        }

        /// <summary>
        /// All new namespaces defined in "Microsoft.VisualBasic" are added
        /// as namespaces that can be
        /// used without using directive (global import).
        /// Use this method to simplify code completion for a namespaces.
        /// </summary>
        protected virtual void RegisterDefaultNamespaces(ProjectId projectId)
        {
            // Passing the id targets this project rather than falling back to the default project.
            RegisterNamespaces(
                new string[]
                {
                    "Microsoft.VisualBasic", "Microsoft.VisualBasic.VBMath"
                }, projectId: projectId);
        }

        /// <inheritdoc/>
        protected override string GetLanguage()
        {
            return "Visual Basic";
        }

        /// <inheritdoc/>
        protected override string[] GetDefaultAssemblies(
            TechnologyEnvironment technology,
            TargetFramework targetFramework,
            IDefaultAssembliesProvider? defaultAssembliesProvider = null)
        {
            string[] result =
                base.GetDefaultAssemblies(technology, targetFramework,
                    defaultAssembliesProvider);
            // Matches on a case-insensitive substring of each path, so an entry such as
            // "C:\ref\microsoft.visualbasic.dll" counts and the list is returned unchanged.
            foreach (string s in result)
            {
                if (s.Contains("Microsoft.VisualBasic.dll",
                    StringComparison.OrdinalIgnoreCase))
                {
                    return result;
                }
            }

            // Otherwise the assembly is appended by name without an extension, for example giving
            // ["System.Runtime", "Microsoft.VisualBasic"].
            return result.Concat(new string[]
            {
                "Microsoft.VisualBasic",
            }).ToArray();
        }

        /// <inheritdoc/>
        protected override CompilationOptions GetCompilationOptions(ProjectId? projectId)
        {
            // Both branches use the same language switches: Option Strict Off, Option Infer On,
            // Option Explicit On and binary comparison; only script mode adds resolvers.
            if (SourceKind == SourceCodeKind.Regular)
            {
                return new VisualBasicCompilationOptions(
                    OutputKind.DynamicallyLinkedLibrary,
                    mainTypeName: null,
                    scriptClassName: "Script",
                    globalImports: null,
                    rootNamespace: null,
                    optionStrict: OptionStrict.Off,
                    optionInfer: true,
                    optionExplicit: true,
                    optionCompareText: false,
                    parseOptions: GetParserOptions(projectId) as VisualBasicParseOptions);
            }

            // Script mode adds resolvers so that loaded source files and referenced assemblies are
            // found through the configured search paths and base directory.
            ScriptSourceFileResolver sourceResolver =
                new ScriptSourceFileResolver(this, ScriptSearchPaths, null);
            ScriptReferenceResolver referenceResolver =
                new ScriptReferenceResolver(AssemblySearchPaths, FrameworkPath, BaseDirectory);
            return new VisualBasicCompilationOptions(
                    OutputKind.DynamicallyLinkedLibrary,
                    mainTypeName: null,
                    scriptClassName: "Script",
                    globalImports: null,
                    rootNamespace: null,
                    optionStrict: OptionStrict.Off,
                    optionInfer: true,
                    optionExplicit: true,
                    optionCompareText: false,
                    parseOptions: GetParserOptions(projectId) as VisualBasicParseOptions,
                    sourceReferenceResolver: sourceResolver,
                    metadataReferenceResolver: referenceResolver);
        }

        /// <inheritdoc/>
        protected override bool IsScriptFileReferenced(SyntaxNode root, string fileName)
        {
            // A new walker is built for each query, so no file list carries over between calls.
            LoadDirectiveVisitor visitor = new LoadDirectiveVisitor(this);
            return visitor.IsFileReferenced(root, fileName);
        }

        /// <inheritdoc/>
        protected override ParseOptions GetParserOptions(ProjectId? projectId)
        {
            string[] conditionals = GetConditionals(projectId);
            // The parse kind follows SourceKind, so script solutions parse their trees as scripts.
            var result = VisualBasicParseOptions.Default.WithKind(SourceKind)
                .WithPreprocessorSymbols(GetPreprocessorSymbols(conditionals));
            string? languageVersionText = GetLanguageVersion(projectId);
            // A blank version leaves the default in place, and text that LanguageVersionFacts
            // cannot parse is dropped without error.
            if (!string.IsNullOrWhiteSpace(languageVersionText))
            {
                LanguageVersion languageVersion = Microsoft.CodeAnalysis.VisualBasic.LanguageVersion.Default;
                if (LanguageVersionFacts.TryParse(languageVersionText, ref languageVersion))
                {
                    result = result.WithLanguageVersion(languageVersion);
                }
            }

            return result;
        }

        /// <summary>
        /// Converts conditional definitions array to the list
        /// acceptable by <see cref="VisualBasicParseOptions.Default.
        /// WithPreprocessorSymbols(IEnumerable{KeyValuePair{string, object}})"/>.
        /// </summary>
        /// <param name="conditionals">Conditional definitions array.</param>
        /// <returns>The list acceptable by <see cref="VisualBasicParseOptions"/>.</returns>
        protected IList<KeyValuePair<string, object?>> GetPreprocessorSymbols(
            string[]? conditionals)
        {
            IList<KeyValuePair<string, object?>> preprocessorSymbols =
                new List<KeyValuePair<string, object?>>();
            if (conditionals != null)
            {
                foreach (string conditional in conditionals)
                {
                    // Splits only at the first '=': "DEBUG=True" gives ("DEBUG", true), "LEVEL=2"
                    // gives ("LEVEL", 2), and "X=a=b" gives ("X", "a=b").
                    int i = conditional.IndexOf('=');
                    if (i >= 0)
                    {
                        preprocessorSymbols.Add(new KeyValuePair<string, object?>(
                            conditional.Substring(0, i),
                            ParseValue(conditional.Substring(i + 1))));
                    }
                    else
                    {
                        // A name with no '=' is defined with the integer value -1, so "TRACE"
                        // gives ("TRACE", -1).
                        preprocessorSymbols.Add(new KeyValuePair<string, object?>(
                            conditional, -1));
                    }
                }
            }

            return preprocessorSymbols;
        }

        /// <summary>
        /// Converts value of custom conditional definitions to the separate type.
        /// It's required by <see cref="GetPreprocessorSymbols"/> method.
        /// This method supports boolean, integer and double value types.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>Value with original or converted type.</returns>
        protected object? ParseValue(string value)
        {
            bool boolValue;
            // The order of the tests decides the type: bool is tried first, then int, then double,
            // so "1" becomes an int rather than a double.
            if (bool.TryParse(value, out boolValue))
            {
                return boolValue;
            }

            int intValue;
            if (int.TryParse(value, out intValue))
            {
                return intValue;
            }

            double doubleValue;
            // Reached only when int parsing fails, so "2.5" becomes a double; double.TryParse uses
            // the current culture's number format.
            if (double.TryParse(value, out doubleValue))
            {
                return doubleValue;
            }

            // Anything that matches none of the three types is kept as the original string.
            return value;
        }

        /// <inheritdoc/>
        protected override void HandleException(Exception exception)
        {
            // With no debugger attached, every exception passed here is dropped silently.
            if (!Debugger.IsAttached)
            {
                return;
            }

            // A missing assembly whose file name contains ".features" is reported through
            // ErrorHandler with a hint about the Features assemblies, and is not rethrown.
            if (exception is FileNotFoundException)
            {
                string fileName = ((FileNotFoundException)exception).FileName;
                if (fileName.ToLower().Contains(".features"))
                {
                    string message = exception.Message;
                    message += "\r\nPlease consider adding reference to Microsoft.CodeAnalysis.Features.dll and Microsoft.CodeAnalysis.VisualBasic.Features.dll to your project";
                    message += "\r\nor installing Veldevik.Studio.RoslynDependencies NuGet package.";
                    ErrorHandler.Error(message);
                    return;
                }
            }

            // Failures raised from the Workspaces assembly are reported instead of thrown; any
            // other exception is rethrown while a debugger is attached.
            if (exception.Source == "Microsoft.CodeAnalysis.Workspaces")
            {
                string message = exception.Message;
                message += "\r\nPlease consider adding reference to Microsoft.CodeAnalysis.VisualBasic.Workspaces.dll to your project.";
                ErrorHandler.Error(message);
            }
            else
            {
                throw exception;
            }
        }

        /// <inheritdoc/>
        protected override MefHostServices GetRoslynCompositionHost()
        {
            // The cached host is returned whether it was built by this instance or by another one.
            if (compositionHost != null)
            {
                return compositionHost;
            }

            IEnumerable<System.Reflection.Assembly> assemblies =
                MefHostServices.DefaultAssemblies;
            try
            {
                // The array is built eagerly inside the try, so a failed Assembly.Load surfaces
                // here and assemblies keeps only the defaults.
                assemblies = assemblies.Concat(
                    new System.Reflection.Assembly[]
                    {
                        System.Reflection.Assembly.Load("Microsoft.CodeAnalysis.Features"),
                        System.Reflection.Assembly.Load("Microsoft.CodeAnalysis.VisualBasic.Features"),
                    });
            }
            catch (Exception e)
            {
                // Depending on HandleException, the failure is either reported or swallowed, and
                // the host is then built without the Features assemblies, or the exception is
                // rethrown and nothing is cached.
                HandleException(e);
            }

            // Whatever set was loaded is cached for the process, so a host built without the
            // Features assemblies stays that way for all later instances.
            compositionHost = MefHostServices.Create(assemblies);
            return compositionHost;
        }

        private IList<GlobalImport>? GetGlobalImports(string[]? namespaces)
        {
            // Returning null for null or empty input makes RegisterNamespaces leave the global
            // imports unchanged.
            if (namespaces == null || namespaces.Length == 0)
            {
                return null;
            }

            IList<GlobalImport> result = new List<GlobalImport>();
            foreach (string ns in namespaces)
            {
                // Each entry is parsed as import-clause text, for example "Microsoft.VisualBasic".
                result.Add(GlobalImport.Parse(ns));
            }

            return result;
        }

        /// <summary>
        /// Walks structured-trivia depth because preprocessor directives are structured trivia and
        /// would otherwise be skipped.
        /// </summary>
        private class LoadDirectiveVisitor : VisualBasicSyntaxWalker
        {
            private IRoslynSolution solution;
            private ScriptSourceFileResolver sourceResolver;
            /// <summary>
            /// Holds the resolved paths of the current walk only; it is emptied at the start of
            /// each IsFileReferenced call.
            /// </summary>
            private IList<string> files = new List<string>();

            public LoadDirectiveVisitor(IRoslynSolution solution)
                : base(SyntaxWalkerDepth.StructuredTrivia)
            {
                this.solution = solution;
                sourceResolver = new ScriptSourceFileResolver(
                    solution,
                    solution.ScriptSearchPaths, null);
            }

            public bool IsFileReferenced(SyntaxNode node, string fileName)
            {
                files.Clear();
                Visit(node);
                // The match is case-insensitive against resolved paths, so the caller's file name
                // must be in the same form the resolver returns.
                return files.Contains(fileName, CaseInsensitiveComparison.Comparer);
            }

            public override void VisitExternalSourceDirectiveTrivia(
                ExternalSourceDirectiveTriviaSyntax node)
            {
                // ValueText gives the directive's string without its quotes.
                string fileName = node.ExternalSource.ValueText;
                if (ResolveFile(ref fileName))
                {
                    files.Add(fileName);
                }

                // Continues the walk after recording the file.
                base.VisitExternalSourceDirectiveTrivia(node);
            }

            private bool ResolveFile(ref string fileName)
            {
                // Resolves with no base path; a name that does not resolve is not recorded at all.
                string? res = sourceResolver.ResolveReference(fileName, null);
                if (!string.IsNullOrEmpty(res))
                {
                    fileName = res!;
                    return true;
                }

                return false;
            }
        }
    }
}
