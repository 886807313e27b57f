/*
 * Finds Roslyn code refactoring providers by reflection and asks them for refactorings over a text
 * span. A request takes a PerLanguageCodeRefactoringProvider from a static per-language cache
 * under a lock, which builds it on first use. Building it scans the shared Features assembly and
 * the C# or Visual Basic one for types marked with ExportCodeRefactoringProviderAttribute for that
 * language. Each request runs every loaded provider with a context whose callback keeps only the
 * actions CanBeApplied accepts. No diagnostic filter applies here, so every provider runs for
 * every request. Type loading goes through CodeFixServiceProvider.GetLoadableTypes.
 */
using System;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CodeActions;
using Microsoft.CodeAnalysis.CodeRefactorings;
using Microsoft.CodeAnalysis.Text;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Veldevik.Syntax.Parsers.Roslyn;

/// <summary>
/// Provides code refactorings that can be provided by Roslyn's code refactoring providers,
/// based on the document.
/// </summary>
public class CodeRefactoringServiceProvider : ICodeRefactoringServiceProvider
{
    /// <summary>
    /// Shared across all instances and threads, and keyed by the project's language name. It is
    /// read and written only inside LoadProvider, under a lock on the dictionary itself.
    /// </summary>
    private static IDictionary<string, PerLanguageCodeRefactoringProvider> providers
        = new Dictionary<string, PerLanguageCodeRefactoringProvider>();

    /// <summary>
    /// Gets a list of code refactorings.
    /// </summary>
    /// <param name="document">The document on which to provide code refactorings.</param>
    /// <param name="textSpan">The part of the document on which to provide code refactorings.</param>
    /// <param name="allDocuments">Whether the code action can apply to all documents
    /// of the project.</param>
    /// <param name="cancellationToken">Cancellation control.</param>
    /// <returns>A task representing code refactoring retrieval.</returns>
    public async Task<IEnumerable<CodeRefactoring>> GetRefactoringsAsync(
        Document document, TextSpan textSpan, bool allDocuments,
        CancellationToken cancellationToken)
    {
        var language = document.Project.Language;
        // The first request for a language pays for the full scan. Later requests reuse the cached
        // provider.
        var provider = LoadProvider(language);

        return provider != null ?
            await provider.GetRefactoringsAsync(document, textSpan,
            allDocuments, cancellationToken) : null;
    }

    /// <summary>
    /// Checks if the code refactoring provider can provide code refactoring for the document.
    /// </summary>
    /// <param name="document">The document.</param>
    /// <param name="textSpan">The text span to inspect.</param>
    /// <param name="allDocuments">Whether the code action can apply to all documents
    /// of the project.</param>
    /// <param name="cancellationToken">Cancellation control.</param>
    /// <returns><see langword="true"/> if an action can be provided for the document;
    /// otherwise <see langword="false"/>.</returns>
    public async Task<bool> HasCodeRefactors(Document document, TextSpan textSpan,
        bool allDocuments, CancellationToken cancellationToken)
    {
        var language = document.Project.Language;
        var provider = LoadProvider(language);

        return provider != null ? await provider.HasCodeRefactors(
            document, textSpan, allDocuments, cancellationToken) : false;
    }

    /// <summary>
    /// Creates and stores the provider inside the lock, so a new language is scanned only once. The
    /// scan blocks other callers until it ends.
    /// </summary>
    private static PerLanguageCodeRefactoringProvider LoadProvider(string language)
    {
        PerLanguageCodeRefactoringProvider provider;
        lock (providers)
        {
            if (!providers.TryGetValue(language, out provider))
            {
                provider = new PerLanguageCodeRefactoringProvider(language);
                providers[language] = provider;
            }
        }

        return provider;
    }

    /// <summary>
    /// Prefers an assembly already loaded in the AppDomain with this simple name, and otherwise
    /// tries Assembly.Load. Returns null when that throws.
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
    /// Holds the CodeRefactoringProvider instances for one language, loaded once by the constructor
    /// and then only read.
    /// </summary>
    internal class PerLanguageCodeRefactoringProvider
    {
        private IList<CodeRefactoringProvider> providers = new List<CodeRefactoringProvider>();

        public PerLanguageCodeRefactoringProvider(string language)
        {
            LoadProviders(language);
        }

        /// <summary>
        /// Shared providers come first and language-specific ones after, which sets the run order.
        /// Other languages get only the shared set.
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

        /// <summary>
        /// Runs each provider in list order and returns one CodeRefactoring for each provider that
        /// offered at least one accepted action. The result can be empty but is never null.
        /// </summary>
        public async Task<IEnumerable<CodeRefactoring>> GetRefactoringsAsync(
            Document document, TextSpan textSpan, bool allDocuments,
            CancellationToken cancellationToken)
        {
            var collection = new List<CodeRefactoring>();

            foreach (var f in providers)
            {
                var actions = new List<CodeAction>();

                // Actions are filtered as they arrive. The lock guards the list in case a provider
                // registers from more than one thread.
                var context = new CodeRefactoringContext(document, textSpan, action =>
                {
                    lock (actions)
                    {
                        if (action.CanBeApplied(document, allDocuments))
                            actions.Add(action);
                    }
                }, cancellationToken);

                // If this provider throws, only its own actions are lost. Refactorings from
                // earlier providers are kept, and the loop continues.
                try
                {
                    // A provider that returns a null task is treated as finished.
                    var task = f.ComputeRefactoringsAsync(context) ?? Task.CompletedTask;

                    await task.ConfigureAwait(false);

                    if (actions.Any())
                        collection.Add(new CodeRefactoring(f, textSpan, actions));
                }
                catch
                {
                    // do nothing
                }

                // This check sits outside the try, so cancellation propagates instead of being
                // swallowed with provider errors.
                cancellationToken.ThrowIfCancellationRequested();
            }

            return collection;
        }

        /// <summary>
        /// Walks the providers like GetRefactoringsAsync, but returns true as soon as one provider
        /// offers an accepted action, and the rest aren't run.
        /// </summary>
        public async Task<bool> HasCodeRefactors(Document document,
            TextSpan textSpan, bool allDocuments, CancellationToken cancellationToken)
        {
            bool hasCodeRefactors = false;

            foreach (var f in providers)
            {
                var context = new CodeRefactoringContext(document, textSpan, action =>
                {
                    // The flag only changes from false to true, and it is checked after each
                    // provider's task completes.
                    if (action.CanBeApplied(document, allDocuments))
                        hasCodeRefactors = true;
                }, cancellationToken);

                try
                {
                    var task = f.ComputeRefactoringsAsync(context) ?? Task.CompletedTask;

                    await task.ConfigureAwait(false);

                    if (hasCodeRefactors)
                        return true;
                }
                catch
                {
                    // do nothing
                }

                cancellationToken.ThrowIfCancellationRequested();
            }

            return false;
        }

        /// <summary>
        /// Adds nothing, and raises no error, when the shared Features assembly is unavailable.
        /// </summary>
        private void LoadSharedProviders(string language)
        {
            var assembly = CodeRefactoringServiceProvider.FindOrLoadAssembly(
                "Microsoft.CodeAnalysis.Features");
            if (assembly == null)
                return;
            var types = CodeFixServiceProvider.GetLoadableTypes(assembly);
            foreach (var type in types)
            {
                TryLoadProviderFromType(type, language);
            }
        }

        private void LoadCSProviders(string language)
        {
            var assembly
                = CodeRefactoringServiceProvider.FindOrLoadAssembly("Microsoft.CodeAnalysis.CSharp.Features");
            if (assembly == null)
                return;
            var types = CodeFixServiceProvider.GetLoadableTypes(assembly);
            foreach (var type in types)
            {
                TryLoadProviderFromType(type, language);
            }
        }

        private void LoadVBProviders(string language)
        {
            var assembly
                = CodeRefactoringServiceProvider.FindOrLoadAssembly("Microsoft.CodeAnalysis.VisualBasic.Features");
            if (assembly == null)
                return;
            var types = CodeFixServiceProvider.GetLoadableTypes(assembly);
            foreach (var type in types)
            {
                TryLoadProviderFromType(type, language);
            }
        }

        /// <summary>
        /// Matches the attribute by full type name from attribute data, without creating the
        /// attribute. Types exported for other languages are ignored.
        /// </summary>
        private void TryLoadProviderFromType(Type type, string language)
        {
            var att = type.GetCustomAttributesData().Where(
                x => x.AttributeType.FullName == "Microsoft.CodeAnalysis.CodeRefactorings.ExportCodeRefactoringProviderAttribute").FirstOrDefault();
            if (att != null)
            {
                if (att.IsSupportedLanguage(language))
                    LoadProvider(type);
            }
        }

        /// <summary>
        /// Types that can't be created, or that aren't a CodeRefactoringProvider, are skipped
        /// silently.
        /// </summary>
        private void LoadProvider(Type type)
        {
            try
            {
                if (Activator.CreateInstance(type) is CodeRefactoringProvider cp)
                    providers.Add(cp);
            }
            catch
            {
            }
        }
    }
}
