/*
 * Computes the indentation column for a line of a Roslyn Document by calling the C# or Visual
 * Basic indentation service in the Workspaces assemblies through reflection. GetIndent takes,
 * under a lock, the one cached PerLanguageIndentationProvider for the project's language. That
 * object binds the service type, its GetIndentation method and the option types once, in its
 * constructor, and then fits each call to the parameters that method declares. A result of -1
 * means no indentation was obtained: the language has no service, binding failed, or the call
 * returned nothing usable. When the service reports a zero offset, the column is measured again
 * from the result's base position, with tabs expanded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Veldevik.Common;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Formatting;
using Microsoft.CodeAnalysis.Text;

namespace Veldevik.Syntax.Parsers.Roslyn
{
    public class IndentationProvider : IIndentationProvider
    {
        private const int DefaultSpacesInTabs = 4;

        private const bool DefaultUseSpaces = true;

        /// <summary>
        /// Keyed by Project.Language; entries are added on first use, never removed, and only read
        /// or written inside the lock in LoadProvider.
        /// </summary>
        private static IDictionary<string, PerLanguageIndentationProvider> providers = new Dictionary<string, PerLanguageIndentationProvider>();

        /// <summary>
        /// spacesInTab only matters when the fallback measures a line containing tabs; -1 signals
        /// that no indentation could be computed.
        /// </summary>
        public int GetIndent(Document document, int line, bool useSpaces, int spacesInTab, CancellationToken cancellationToken)
        {
            string language = document.Project.Language;

            var provider = LoadProvider(language);

            if (provider != null)
                return provider.GetIndent(document, line, useSpaces, spacesInTab, cancellationToken);

            return -1;
        }

        /// <summary>
        /// Spaces with a width of 4 let the per-language provider reuse its prebuilt default
        /// options instead of building new ones per call.
        /// </summary>
        public int GetIndent(Document document, int line, CancellationToken cancellationToken)
        {
            return GetIndent(document, line, DefaultUseSpaces, DefaultSpacesInTabs, cancellationToken);
        }

        /// <summary>
        /// The lookup and the insert sit in one lock, so concurrent first calls for a language
        /// create a single provider. A provider is cached even for a language with no service, and
        /// it then answers -1.
        /// </summary>
        private static PerLanguageIndentationProvider LoadProvider(string language)
        {
            PerLanguageIndentationProvider provider;

            lock (providers)
            {
                if (!providers.TryGetValue(language, out provider))
                {
                    provider = new PerLanguageIndentationProvider(language);
                    providers[language] = provider;
                }
            }

            return provider;
        }

        /// <summary>
        /// Holds the reflection bindings for one language. The constructor fills them in and
        /// GetIndent only reads them. The service instance is created as the last loading step, so
        /// loading that stopped part-way leaves it null and every call returns -1.
        /// </summary>
        internal class PerLanguageIndentationProvider
        {
            private object indentationService;

            private MethodInfo indentationMethod;

            private Type indentationOptionsType;

            private Type lineFormattingOptionsType;

            private Type syntaxFormattingOptionsType;

            private Type parsedDocumentType;

            /// <summary>
            /// True when GetIndentation's third parameter has a type named IndentationOptions; an
            /// options object is then passed instead of IndentStyle.Smart.
            /// </summary>
            private bool getIndentationTakesIndentationOptionsParameter;

            /// <summary>
            /// True when GetIndentation's first parameter has a type named ParsedDocument; one is
            /// then created from the Document on each call.
            /// </summary>
            private bool getIndentationTakesParsedDocumentParameter;

            private object defaultIndentationOptions;

            /// <summary>
            /// A language other than C# or Visual Basic leaves every binding null. The load
            /// methods' boolean results are discarded; success shows only in whether the service
            /// and method fields are set.
            /// </summary>
            public PerLanguageIndentationProvider(string language)
            {
                switch (language)
                {
                    case LanguageNames.CSharp: LoadCSService(); break;
                    case LanguageNames.VisualBasic: LoadVBService(); break;
                }
            }

            public int GetIndent(Document document, int line, bool useSpaces, int spacesInTab, CancellationToken cancellationToken)
            {
                if (indentationService == null || indentationMethod == null)
                    return -1;

                // GetIndentation is called with four positional arguments: the document or parsed
                // document, the line, the options or indent style, and the token. The two flags
                // pick the shape the bound method expects.
                var documentOrParsedDocument = getIndentationTakesParsedDocumentParameter ?
                    CreateParsedDocument(document, cancellationToken) : (object)document;

                var indentationOptionsOrIndentStyle = getIndentationTakesIndentationOptionsParameter ?
                    GetOrCreateIndentationOptions(useSpaces, spacesInTab) : (object)FormattingOptions.IndentStyle.Smart;

                var result = indentationMethod.Invoke(indentationService, new object[]
                    { documentOrParsedDocument, line, indentationOptionsOrIndentStyle, cancellationToken });

                if (result == null)
                    return -1;

                // The result is read by reflection, so a result type without an Offset property
                // gives -1.
                var propOffset = result.GetType().GetProperty("Offset");
                if (propOffset == null)
                    return -1;

                var indent = (int)propOffset.GetValue(result);

                if (indent == 0)
                {
                    // Probably it doesn't works with tabs, we have to use workaround

                    var propBasePosition = result.GetType().GetProperty("BasePosition");
                    // Without a BasePosition property the zero offset is returned unchanged.
                    if (propBasePosition == null)
                        return indent;

                    var basePosition = (int)propBasePosition.GetValue(result);

                    // TryGetText succeeds only when the document's text is already available;
                    // otherwise the indent stays 0.
                    if (document.TryGetText(out SourceText text))
                    {
                        var textLine = text.Lines.GetLineFromPosition(basePosition);

                        var s = textLine.ToString();

                        // Columns are counted from the start of the base position's line up to
                        // that position, and each tab advances to the next multiple of
                        // spacesInTab. With a width of 4, "ab\t" and an offset of 3 give 1, 2 and
                        // then 4; "\t  x" gives 4, 5 and 6. spacesInTab must be positive when a
                        // tab is counted, since it is used as a modulus.
                        var offsetInLine = basePosition - textLine.Start;

                        indent = 0;
                        for (int i = 0; i < offsetInLine; i++)
                        {
                            // Offsets past the line's text count as one column each.
                            if (i < s.Length && s[i] == '\t')
                                indent += spacesInTab - (indent % spacesInTab);
                            else
                                indent++;
                        }
                    }
                }

                return indent;
            }

            /// <summary>
            /// Binds in a fixed order: assembly, service type, options type, GetIndentation, helper
            /// types, and last the service instance. LoadHelperClasses must run after
            /// indentationMethod is set, because it inspects that method's parameters. Types are
            /// matched by simple name and the first match is used.
            /// </summary>
            protected bool LoadCSService()
            {
                Assembly a = FindOrLoadAssembly("Microsoft.CodeAnalysis.CSharp.Workspaces");

                if (a == null)
                    return false;

                var types = a.GetTypes();

                var t = types
                    .FirstOrDefault(x => x.Name == "CSharpIndentationService");

                if (t == null)
                    return false;

                // May be null; the options are then built without syntax formatting options, so
                // tab width and tab use are not applied.
                syntaxFormattingOptionsType = types.FirstOrDefault(x => x.Name == "CSharpSyntaxFormattingOptions");

                indentationMethod = t.GetMethod("GetIndentation");
                if (indentationMethod == null)
                    return false;

                if (!LoadHelperClasses(LanguageNames.CSharp))
                    return false;

                indentationService = CreateInstance(t);
                return indentationService != null;
            }

            /// <summary>
            /// Follows the same sequence as LoadCSService, with the Visual Basic assembly and type
            /// names.
            /// </summary>
            protected bool LoadVBService()
            {
                Assembly a = FindOrLoadAssembly("Microsoft.CodeAnalysis.VisualBasic.Workspaces");

                if (a == null)
                    return false;

                var types = a.GetTypes();

                var t = types
                    .FirstOrDefault(x => x.Name == "VisualBasicIndentationService");

                if (t == null)
                    return false;

                // If this is missing here, LoadHelperClasses looks for the same name in the core
                // Workspaces assembly.
                syntaxFormattingOptionsType = types.FirstOrDefault(x => x.Name == "VisualBasicSyntaxFormattingOptions");

                indentationMethod = t.GetMethod("GetIndentation");
                if (indentationMethod == null)
                    return false;

                if (!LoadHelperClasses(LanguageNames.VisualBasic))
                    return false;

                indentationService = CreateInstance(t);
                return indentationService != null;
            }

            /// <summary>
            /// Sets the two parameter-shape flags from GetIndentation's signature. It then loads
            /// from Microsoft.CodeAnalysis.Workspaces only the types those flags need. Returns
            /// false when a needed type is missing, which leaves the service uncreated; with
            /// neither flag set it succeeds without loading anything.
            /// </summary>
            private bool LoadHelperClasses(string language)
            {
                if (indentationMethod == null)
                    return false;

                var parameters = indentationMethod.GetParameters();

                getIndentationTakesParsedDocumentParameter =
                    parameters.Length > 0 && parameters[0].ParameterType?.Name == "ParsedDocument";

                getIndentationTakesIndentationOptionsParameter =
                    parameters.Length > 2 && parameters[2].ParameterType.Name == "IndentationOptions";

                if (getIndentationTakesIndentationOptionsParameter ||
                    getIndentationTakesParsedDocumentParameter)

                {
                    Assembly a = FindOrLoadAssembly("Microsoft.CodeAnalysis.Workspaces");

                    if (a == null)
                        return false;

                    var types = a.GetTypes();

                    if (syntaxFormattingOptionsType == null && language == LanguageNames.VisualBasic)
                    {
                        syntaxFormattingOptionsType = types.FirstOrDefault(x =>
                        x.Name == "VisualBasicSyntaxFormattingOptions");
                    }

                    if (getIndentationTakesIndentationOptionsParameter)
                    {
                        indentationOptionsType = types.FirstOrDefault(x =>
                        x.Name == "IndentationOptions");

                        lineFormattingOptionsType = types.FirstOrDefault(x =>
                        x.Name == "LineFormattingOptions");

                        if (indentationOptionsType == null || lineFormattingOptionsType == null)
                            return false;

                        // Runs after both type lookups because it needs indentationOptionsType and
                        // syntaxFormattingOptionsType.
                        defaultIndentationOptions = CreateIndentationOptions();
                    }

                    if (getIndentationTakesParsedDocumentParameter)
                    {
                        parsedDocumentType = types.FirstOrDefault(x => x.Name == "ParsedDocument");

                        if (parsedDocumentType == null)
                            return false;
                    }
                }

                return true;
            }

            /// <summary>
            /// IndentationSize takes the tab width and UseTabs the inverse of useSpaces; a property
            /// the type lacks is skipped.
            /// </summary>
            private object CreateLineFormattingOptions(bool useSpaces, int spacesInTab)
            {
                var options = Activator.CreateInstance(lineFormattingOptionsType);
                lineFormattingOptionsType.GetProperty("IndentationSize")?.SetValue(options, spacesInTab);
                lineFormattingOptionsType.GetProperty("UseTabs")?.SetValue(options, !useSpaces);
                return options;
            }

            /// <summary>
            /// Line formatting goes into a syntax formatting options instance, created with
            /// non-public constructors allowed, which is passed to the IndentationOptions
            /// constructor. Without a syntax options type, a parameterless IndentationOptions is
            /// returned and the requested settings are dropped.
            /// </summary>
            private object CreateIndentationOptions(bool useSpaces, int spacesInTab)
            {
                if (syntaxFormattingOptionsType != null)
                {
                    var options = Activator.CreateInstance(syntaxFormattingOptionsType, true);
                    var lineFormattingOptions = CreateLineFormattingOptions(useSpaces, spacesInTab);
                    syntaxFormattingOptionsType.GetProperty("LineFormatting")?
                        .SetValue(options, lineFormattingOptions);
                    return Activator.CreateInstance(indentationOptionsType, new object[] { options });
                }

                return Activator.CreateInstance(indentationOptionsType);
            }

            /// <summary>
            /// Builds the cached default the same way, but leaves line formatting as the syntax
            /// options type creates it.
            /// </summary>
            private object CreateIndentationOptions()
            {
                if (syntaxFormattingOptionsType != null)
                {
                    var options = Activator.CreateInstance(syntaxFormattingOptionsType, true);
                    return Activator.CreateInstance(indentationOptionsType, new object[] { options });
                }

                return Activator.CreateInstance(indentationOptionsType);
            }

            /// <summary>
            /// Spaces with width 4 reuse the object built at load time; every other combination
            /// builds a new options object on each call.
            /// </summary>
            private object GetOrCreateIndentationOptions(bool useSpaces, int spacesInTab)
            {
                if (useSpaces && spacesInTab == DefaultSpacesInTabs)
                {
                    return defaultIndentationOptions;
                }

                return CreateIndentationOptions(useSpaces, spacesInTab);
            }

            /// <summary>
            /// Invokes the public static CreateSynchronously(Document, CancellationToken) on the
            /// ParsedDocument type.
            /// </summary>
            private object CreateParsedDocument(Document document, CancellationToken token)
            {
                return parsedDocumentType.InvokeMember("CreateSynchronously",
                    BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Static,
                    null, null, new object[] { document, token });
            }

            /// <summary>
            /// Any exception from construction becomes null, which the load methods treat as
            /// failure.
            /// </summary>
            private object CreateInstance(Type type)
            {
                try
                {
                    return Activator.CreateInstance(type);
                }
                catch
                {
                    return null;
                }
            }

            /// <summary>
            /// Prefers an assembly already loaded in the current AppDomain with the same simple
            /// name, and only then tries Assembly.Load; a failed load is swallowed and gives null.
            /// </summary>
            private Assembly FindOrLoadAssembly(string name)
            {
                var a = AppDomain.CurrentDomain.GetAssemblies()
                        .FirstOrDefault(x => x.GetName().Name == name);

                try
                {
                    if (a == null)
                        a = Assembly.Load(name);
                }
                catch
                {
                }

                return a;
            }
        }
    }
}
