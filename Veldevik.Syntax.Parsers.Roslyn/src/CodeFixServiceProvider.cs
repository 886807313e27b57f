/*
 * Finds Roslyn code fix providers by reflection and asks them for fixes to one diagnostic.
 * GetCodeFixes and HasCodeFixes take a PerLanguageCodeFixProvider from a static per-language
 * cache, which builds it on first use. Building it scans the shared Features assembly plus the C#
 * or Visual Basic one, and creates each type marked with ExportCodeFixProviderAttribute for that
 * language. Each request then runs the providers whose fixable ids include the diagnostic's id. It
 * collects the actions they register through a callback and keeps those that pass CanBeApplied.
 * Provider exceptions are swallowed, and cancellation is checked between providers.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CodeActions;
using Microsoft.CodeAnalysis.CodeFixes;
using Microsoft.CodeAnalysis.Text;

namespace Veldevik.Syntax.Parsers.Roslyn;

/// <summary>
/// Provides code fixes that can be provided by Roslyn's code fix providers,
/// based on the document.
/// </summary>
public class CodeFixServiceProvider : ICodeFixServiceProvider
{
    /// <summary>
    /// Shared across all instances and threads, and keyed by the project's language name, such as
    /// LanguageNames.CSharp. It is read and written only inside LoadProvider, under a lock on the
    /// dictionary itself.
    /// </summary>
    private static IDictionary<string, PerLanguageCodeFixProvider> providers
        = new Dictionary<string, PerLanguageCodeFixProvider>();

    /// <summary>
    /// Gets a list of code fixes.
    /// </summary>
    /// <param name="document">The document on which to provide code fixes.</param>
    /// <param name="textSpan">The part of the document on which to provide code fixes.</param>
    /// <param name="diagnostic">The diagnostic result information.</param>
    /// <param name="allDocuments">Whether the code action can apply to all documents
    /// of the project.</param>
    /// <param name="cancellationToken">Cancellation control.</param>
    /// <returns>A task representing code fix retrieval.</returns>
    public async Task<IEnumerable<CodeFixCollection>> GetCodeFixes(
        Document document, TextSpan textSpan, Diagnostic diagnostic,
        bool allDocuments, CancellationToken cancellationToken)
    {
        var language = document.Project.Language;
        // The first request for a language pays for the full assembly scan. Later requests for
        // that language reuse the cached provider.
        var provider = LoadProvider(language);

        return provider != null ? await provider.GetFixesAsync(
            document, textSpan, diagnostic, allDocuments, cancellationToken) : null;
    }

    /// <summary>
    /// Checks if the code fix provider can provide code fixes for the document.
    /// </summary>
    /// <param name="document">The document.</param>
    /// <param name="textSpan">The text span to inspect.</param>
    /// <param name="diagnostic">The diagnostic information of the diagnostic result.</param>
    /// <param name="allDocuments">Whether the code action can apply to all documents
    /// of the project.</param>
    /// <param name="cancellationToken">Cancellation control.</param>
    /// <returns>A task representing code fix checking.</returns>
    public async Task<bool> HasCodeFixes(Document document, TextSpan textSpan,
        Diagnostic diagnostic, bool allDocuments, CancellationToken cancellationToken)
    {
        var language = document.Project.Language;
        var provider = LoadProvider(language);

        return provider != null ? await provider.HasFixesAsync(
            document, textSpan, diagnostic, allDocuments, cancellationToken) : false;
    }

    /// <summary>
    /// Builds and stores the provider while holding the lock, so two threads asking for the same
    /// new language build it once. The scan runs inside the lock, so a request for any other
    /// language waits until the scan ends.
    /// </summary>
    private static PerLanguageCodeFixProvider LoadProvider(string language)
    {
        PerLanguageCodeFixProvider provider;
        lock (providers)
        {
            if (!providers.TryGetValue(language, out provider))
            {
                provider = new PerLanguageCodeFixProvider(language);
                providers[language] = provider;
            }
        }

        return provider;
    }

    /// <summary>
    /// Prefers an assembly already loaded in the current AppDomain with this simple name, and
    /// otherwise tries Assembly.Load. Returns null when nothing is loaded and Assembly.Load throws,
    /// so callers must check for null.
    /// </summary>
    private static Assembly FindOrLoadAssembly(string name)
    {
        var result = AppDomain.CurrentDomain.GetAssemblies()
            .FirstOrDefault(x => x.GetName().Name == name);
        try
        {
            if (result == null)
                result = Assembly.Load(name);
        }
        catch
        {
        }

        return result;
    }

    /// <summary>
    /// Returns every type, or, after a ReflectionTypeLoadException, only the types that did load.
    /// CodeRefactoringServiceProvider's scans use it as well.
    /// </summary>
    internal static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
    {
        try
        {
            return assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException e)
        {
            // Types whose dependencies can't be loaded are left out; the others still provide.
            return e.Types.Where(x => x != null);
        }
    }

    /// <summary>
    /// Holds the CodeFixProvider instances for one language. The constructor fills the list once,
    /// and requests only read it afterwards.
    /// </summary>
    internal class PerLanguageCodeFixProvider
    {
        private IList<CodeFixProvider> providers = new List<CodeFixProvider>();

        public PerLanguageCodeFixProvider(string language)
        {
            LoadProviders(language);
        }

        /// <summary>
        /// Shared providers are loaded first and language-specific ones after them, which sets the
        /// order requests run them in. A language other than C# or Visual Basic gets only the
        /// shared set.
        /// </summary>
        public void LoadProviders(string language)
        {
            LoadSharedProviders(language);

            switch (language)
            {
                case LanguageNames.CSharp:
                    LoadCSProviders(language);
                    break;
                case LanguageNames.VisualBasic:
                    LoadVBProviders(language);
                    break;
            }
        }

        public async Task<IEnumerable<CodeFixCollection>> GetFixesAsync(Document document,
            TextSpan textSpan, Diagnostic diagnostic, bool allDocuments, CancellationToken cancellationToken)
        {
            // The context carries only this one diagnostic, so providers are asked to fix just
            // that one.
            var diagnostics = ImmutableArray.Create(diagnostic);
            var collection = new List<CodeFixCollection>();

            foreach (var f in providers)
            {
                if (CanProvideCodeFix(f, diagnostic))
                {
                    var fixes = new List<CodeFix>();

                    // Actions with no applicable diagnostics, or that CanBeApplied refuses, are
                    // dropped as they arrive. The lock guards the list in case a provider
                    // registers from more than one thread.
                    var context = new CodeFixContext(document, textSpan, diagnostics, (action, applicableDiagnostics) =>
                    {
                        lock (fixes)
                        {
                            if (!applicableDiagnostics.IsEmpty
                            && action.CanBeApplied(document, allDocuments))
                            {
                                fixes.Add(new CodeFix(document.Project, action, applicableDiagnostics));
                            }
                        }
                    }, cancellationToken);

                    // An exception from this provider drops only its own fixes. Collections
                    // already gathered from earlier providers are kept, and the loop goes on.
                    try
                    {
                        // A provider that returns a null task is treated as finished.
                        var task = f.RegisterCodeFixesAsync(context) ?? Task.CompletedTask;

                        await task.ConfigureAwait(false);

                        // A CodeFixCollection is added only for a provider that registered at
                        // least one accepted fix. The result can therefore be empty, but this
                        // method never returns null.
                        if (fixes.Any())
                            collection.Add(new CodeFixCollection(f, textSpan, fixes));
                    }
                    catch
                    {
                        // do nothing.
                    }

                    // This check sits outside the try, so cancellation escapes as
                    // OperationCanceledException instead of being swallowed along with provider
                    // errors.
                    cancellationToken.ThrowIfCancellationRequested();
                }
            }

            return collection;
        }

        /// <summary>
        /// Runs the same walk as GetFixesAsync, but returns true as soon as one provider has
        /// registered an accepted fix, and the remaining providers aren't run.
        /// </summary>
        public async Task<bool> HasFixesAsync(Document document,
            TextSpan textSpan, Diagnostic diagnostic, bool allDocuments,
            CancellationToken cancellationToken)
        {
            var diagnostics = ImmutableArray.Create(diagnostic);
            var hasCodeFix = false;

            foreach (var f in providers)
            {
                if (CanProvideCodeFix(f, diagnostic))
                {
                    var context = new CodeFixContext(document, textSpan, diagnostics, (action, applicableDiagnostics) =>
                    {
                        if (!applicableDiagnostics.IsEmpty
                        && action.CanBeApplied(document!, allDocuments))
                        {
                            // The flag only ever changes from false to true, and it is read after
                            // each provider's task completes.
                            hasCodeFix = true;
                        }
                    }, cancellationToken);

                    try
                    {
                        var task = f.RegisterCodeFixesAsync(context) ?? Task.CompletedTask;

                        await task.ConfigureAwait(false);

                        if (hasCodeFix)
                            return true;
                    }
                    catch
                    {
                        // do nothing.
                    }

                    cancellationToken.ThrowIfCancellationRequested();
                }
            }

            return false;
        }

        /// <summary>
        /// If Microsoft.CodeAnalysis.Features can't be found or loaded, no shared providers are
        /// added and no error is raised.
        /// </summary>
        private void LoadSharedProviders(string language)
        {
            var assembly = CodeFixServiceProvider.FindOrLoadAssembly(
                "Microsoft.CodeAnalysis.Features");
            if (assembly == null)
                return;
            var types = GetLoadableTypes(assembly);
            foreach (var type in types)
            {
                TryLoadProviderFromType(type, language);
            }
        }

        private void LoadCSProviders(string language)
        {
            var assembly
                = CodeFixServiceProvider.FindOrLoadAssembly("Microsoft.CodeAnalysis.CSharp.Features");
            if (assembly == null)
                return;
            var types = GetLoadableTypes(assembly);
            foreach (var type in types)
            {
                TryLoadProviderFromType(type, language);
            }
        }

        private void LoadVBProviders(string language)
        {
            var assembly
                = CodeFixServiceProvider.FindOrLoadAssembly("Microsoft.CodeAnalysis.VisualBasic.Features");
            if (assembly == null)
                return;
            var types = GetLoadableTypes(assembly);
            foreach (var type in types)
            {
                TryLoadProviderFromType(type, language);
            }
        }

        /// <summary>
        /// Matches the attribute by its full type name from attribute data, so the attribute is
        /// never instantiated. A type without the attribute, or one exported for other languages,
        /// is ignored. For example, a provider exported only for C# is skipped when the language is
        /// Visual Basic.
        /// </summary>
        private void TryLoadProviderFromType(Type type, string language)
        {
            var att = type.GetCustomAttributesData().Where(
                x => x.AttributeType.FullName == "Microsoft.CodeAnalysis.CodeFixes.ExportCodeFixProviderAttribute").FirstOrDefault();
            if (att != null)
            {
                if (att.IsSupportedLanguage(language))
                    LoadProvider(type);
            }
        }

        /// <summary>
        /// A type that Activator can't create, such as one that is abstract, has no public
        /// parameterless constructor or has a constructor that throws, is skipped silently. So is a
        /// type that isn't a CodeFixProvider.
        /// </summary>
        private void LoadProvider(Type type)
        {
            try
            {
                if (Activator.CreateInstance(type) is CodeFixProvider cp)
                    providers.Add(cp);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Ids are compared with exact, case-sensitive string equality, so a diagnostic with id X1
        /// reaches only providers that list X1.
        /// </summary>
        private bool CanProvideCodeFix(CodeFixProvider provider, Diagnostic diagnostic)
        {
            return provider.FixableDiagnosticIds.Any(x => x == diagnostic.Id);
        }
    }
}
