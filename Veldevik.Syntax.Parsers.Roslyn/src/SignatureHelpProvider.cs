/*
 * Gets signature help by reaching into Roslyn's Features assemblies through reflection, because
 * their provider and result types are only known by name at runtime. The public GetItems fetches
 * or builds one cached AggregateSignatureHelpProvider per language. That aggregate first resolves
 * Roslyn's helper types, then scans the language's Features assembly for exported providers and
 * wraps each one in a SignatureProvider. On a request it asks every provider, keeps the result
 * whose applicable span covers the position and starts last, and copies it into this library's
 * SignatureHelpItems and SignatureHelpItem objects. Helper types must be resolved before providers
 * are loaded, because every reflected property read depends on them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

using Veldevik.Common;
using Veldevik.Syntax;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

namespace Veldevik.Syntax.Parsers.Roslyn
{
    /// <summary>
    /// Provides signature help items for a position in a document.
    /// </summary>
    public class SignatureHelpProvider : ISignatureHelpProvider
    {
        /// <summary>
        /// Holds the copied result; CreateHelpItems(object) fills it, and the internal setters keep
        /// outside code from changing it.
        /// </summary>
        internal class SignatureHelpItems : ISignatureHelpItems
        {
            public IList<SignatureHelpItem> Items { get; internal set; }

            public TextSpan ApplicableSpan { get; internal set; }

            public int ArgumentIndex { get; internal set; }

            public int ArgumentCount { get; internal set; }

            public string ArgumentName { get; internal set; }

            /// <summary>
            /// Nullable because Roslyn's value may be null, and the (int?) cast in CreateHelpItems
            /// keeps that null.
            /// </summary>
            public int? SelectedItemIndex { get; internal set; }
        }

        /// <summary>
        /// One instance per language. Its Type fields are set once by LoadHelperClasses. If any of
        /// them cannot be found, the providers list stays empty and GetItems returns null for every
        /// request.
        /// </summary>
        internal class AggregateSignatureHelpProvider
        {
            private Type triggerInfoType;

            private Type signatureItemsType;

            private Type signatureItemType;

            private Type signatureParameterType;

            private Type memberDisplayOptionsType;

            private IList<SignatureProvider> providers = new List<SignatureProvider>();

            public AggregateSignatureHelpProvider(string language)
            {
                LoadProviders(language);
            }

            /// <summary>
            /// Tries each provider in load order and returns the best matching result, converted,
            /// or null if no provider produced a span that covers the position.
            /// </summary>
            public ISignatureHelpItems GetItems(Document document, int position,
                SignatureHelpTriggerInfo triggerInfo, CancellationToken cancellationToken = default)
            {
                // The list is empty for a language other than C# or Visual Basic, or when a
                // required Roslyn assembly or type could not be found.
                if (providers.Count == 0)
                    return null;
                object bestItems = null;
                foreach (var provider in providers)
                {
                    // This check sits outside the try, so cancellation between providers reaches
                    // the caller instead of being swallowed.
                    cancellationToken.ThrowIfCancellationRequested();
                    // Any exception from one provider is swallowed, including a reflection failure
                    // or an error rethrown when the task result is read. The remaining providers
                    // still run.
                    try
                    {
                        // A new Roslyn trigger object is built for each provider from the same
                        // triggerInfo.
                        var items = provider.GetItems(
                            document, position, CreateTrigger(triggerInfo), signatureItemsType, cancellationToken);
                        if (items != null)
                        {
                            var applicableSpan = GetApplicableSpan(items);

                            // TextSpan.IntersectsWith(int) counts both ends as inside. For
                            // example, a span starting at 10 with length 10 accepts positions 10
                            // through 20.
                            if (applicableSpan.IntersectsWith(position))
                            {
                                // Suppose an outer call's span starts at 5 and a nested call's
                                // span starts at 12, and both cover position 15. The nested call
                                // wins because its start is greater.
                                if (IsBetter(bestItems, applicableSpan))
                                {
                                    bestItems = items;
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                // bestItems is typed object, so this resolves to the CreateHelpItems(object)
                // overload, not the IEnumerable one.
                return bestItems != null ? CreateHelpItems(bestItems) : null;
            }

            /// <summary>
            /// The first candidate always wins. A later one replaces it only if its start is
            /// strictly greater, so on a tie the earlier provider is kept. A null span compares as
            /// false.
            /// </summary>
            private bool IsBetter(object bestItems, TextSpan? currentTextSpan)
            {
                if (bestItems is null)
                    return true;
                return currentTextSpan?.Start > GetApplicableSpan(bestItems).Start;
            }

            /// <summary>
            /// Looks for an already loaded assembly by simple name first, then tries Assembly.Load.
            /// A load failure is swallowed and gives null.
            /// </summary>
            private Assembly FindOrLoadAssembly(string name)
            {
                Assembly result = AppDomain.CurrentDomain.GetAssemblies()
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
            /// Types are matched by simple Name only, and the first match in GetTypes order is
            /// taken. The method returns true only when all five types were found.
            /// </summary>
            private bool LoadHelperClasses()
            {
                var assembly = FindOrLoadAssembly("Microsoft.CodeAnalysis.Features");
                if (assembly == null)
                    return false;

                var types = assembly.GetTypes();
                triggerInfoType = types.FirstOrDefault(x => x.Name == "SignatureHelpTriggerInfo");
                signatureItemsType = types.FirstOrDefault(x => x.Name == "SignatureHelpItems");
                signatureItemType = types.FirstOrDefault(x => x.Name == "SignatureHelpItem");
                signatureParameterType = types.FirstOrDefault(x => x.Name == "SignatureHelpParameter");
                if (triggerInfoType == null || signatureItemsType == null || signatureItemType == null ||
                    signatureParameterType == null)
                    return false;

                // The display options type comes from the Workspaces assembly. An instance of it
                // is passed as the fourth argument to every provider's GetItemsAsync.
                assembly = FindOrLoadAssembly("Microsoft.CodeAnalysis.Workspaces");
                if (assembly == null)
                    return false;

                types = assembly.GetTypes();
                memberDisplayOptionsType = types.FirstOrDefault(x => x.Name == "MemberDisplayOptions");
                return memberDisplayOptionsType != null;
            }

            /// <summary>
            /// Provider discovery is skipped entirely when the helper types are missing, which
            /// leaves this aggregate permanently empty.
            /// </summary>
            private void LoadProviders(string language)
            {
                if (!LoadHelperClasses())
                    return;

                switch (language)
                {
                    case LanguageNames.CSharp:
                        LoadCSProviders(language);
                        break;
                    case LanguageNames.VisualBasic:
                        LoadVBProviders(language);
                        break;
                    default:
                        break;
                }
            }

            /// <summary>
            /// GetMethod(string) finds public methods only. A type without a public GetItemsAsync
            /// is silently skipped. Each provider gets its own options instance.
            /// </summary>
            private void LoadProvider(Type type, string language)
            {
                var method = type.GetMethod("GetItemsAsync");
                if (method == null)
                    return;
                var memberDisplayOptions = AssemblyUtilities.SafeCreateInstance(memberDisplayOptionsType);
                providers.Add(new SignatureProvider()
                {
                    Name = type.Name,
                    Language = language,
                    ProviderType = type,
                    GetItemsMethod = method,
                    MemberDisplayOptions = memberDisplayOptions,
                });
            }

            /// <summary>
            /// Scans every type in the C# Features assembly. Only attributed types become
            /// providers.
            /// </summary>
            private void LoadCSProviders(string language)
            {
                var assembly = FindOrLoadAssembly("Microsoft.CodeAnalysis.CSharp.Features");
                if (assembly == null)
                    return;
                var types = assembly.GetTypes();
                foreach (var t in types)
                    TryLoadProviderFromType(t, language);
            }

            /// <summary>
            /// Same scan as the C# case, against the Visual Basic Features assembly.
            /// </summary>
            private void LoadVBProviders(string language)
            {
                var assembly = FindOrLoadAssembly("Microsoft.CodeAnalysis.VisualBasic.Features");
                if (assembly == null)
                    return;
                var types = assembly.GetTypes();
                foreach (var t in types)
                    TryLoadProviderFromType(t, language);
            }

            /// <summary>
            /// The export attribute is matched by its full name string because its type is not
            /// referenced at compile time. The type is loaded only if IsSupportedLanguage reports
            /// the requested language.
            /// </summary>
            private void TryLoadProviderFromType(Type type, string language)
            {
                var attributes = type.GetCustomAttributesData().Where(
                    x => x.AttributeType.FullName ==
                    "Microsoft.CodeAnalysis.SignatureHelp.ExportSignatureHelpProviderAttribute");
                CustomAttributeData attr = attributes?.FirstOrDefault();
                if (attr != null)
                {
                    if (attr.IsSupportedLanguage(language))
                        LoadProvider(type, language);
                }
            }

            /// <summary>
            /// Describes one reflected provider type. The provider instance itself is created
            /// lazily on first use.
            /// </summary>
            internal class SignatureProvider
            {
                private object provider;

                public string Name { get; set; }

                public string Language { get; set; }

                public Type ProviderType { get; set; }

                public MethodInfo GetItemsMethod { get; set; }

                public object MemberDisplayOptions { get; set; }

                /// <summary>
                /// The created instance is cached. If creation yields null, it is attempted again
                /// on each later access.
                /// </summary>
                public object Provider
                {
                    get
                    {
                        if (provider == null)
                            provider = AssemblyUtilities.SafeCreateInstance(ProviderType);
                        return provider;
                    }
                }

                /// <summary>
                /// Calls GetItemsAsync with arguments in its parameter order: document, position,
                /// trigger, options, token. It then reads Task&lt;SignatureHelpItems&gt;.Result,
                /// which blocks until the task completes, so this call is synchronous. Any
                /// exception raised here surfaces in the aggregate's catch.
                /// </summary>
                public object GetItems(Document document, int position, object trigger,
                    Type signatureItemsType, CancellationToken cancellationToken)
                {
                    if (Provider == null)
                        return null;
                    var parameters = new object[]
                    {
                        document, position, trigger, MemberDisplayOptions, cancellationToken
                    };
                    var task = (GetItemsMethod.Invoke(Provider, parameters) as Task)!;
                    PropertyInfo resultProp = typeof(Task<>).MakeGenericType(
                        signatureItemsType!).GetProperty("Result");
                    return resultProp.GetValue(task);
                }
            }

            /// <summary>
            /// Roslyn's trigger type is expected to have exactly one non-public instance
            /// constructor, since Single throws otherwise. TriggerReason is converted by its
            /// integer value into that constructor's first parameter enum, so both enums must share
            /// numeric values.
            /// </summary>
            private object CreateTrigger(SignatureHelpTriggerInfo triggerInfo)
            {
                BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
                var constructor = triggerInfoType!.GetConstructors(flags).Single();
                return constructor.Invoke(new object[]
                {
                    Enum.ToObject(constructor.GetParameters()[0].ParameterType, (int)triggerInfo.TriggerReason),
                    triggerInfo.TriggerCharacter
                });
            }

            /// <summary>
            /// Converts each reflected parameter in order, keeping the original order of the
            /// parameter list.
            /// </summary>
            private IList<SignatureHelpItem.SignatureHelpParameter> CreateHelpParameters(IEnumerable parameters)
            {
                var result = new List<SignatureHelpItem.SignatureHelpParameter>();
                foreach (object parameter in parameters)
                    result.Add(CreateHelpParameter(parameter));
                return result;
            }

            /// <summary>
            /// Copies properties by name. The ! operators only silence nullable warnings; each
            /// named property must exist on the reflected type, or dereferencing it throws. Display
            /// part lists stay untyped IList objects, and DocumentationFactory must be castable to
            /// Func&lt;CancellationToken, IEnumerable&gt;.
            /// </summary>
            private SignatureHelpItem.SignatureHelpParameter CreateHelpParameter(object parameter)
            {
                var result = new SignatureHelpItem.SignatureHelpParameter();
                PropertyInfo property = signatureParameterType!.GetProperty("Name");
                result.Name = (string)property!.GetValue(parameter)!;
                property = signatureParameterType.GetProperty("IsOptional");
                result.IsOptional = (bool)property!.GetValue(parameter)!;
                property = signatureParameterType.GetProperty("PrefixDisplayParts");
                result.PrefixDisplayParts = (IList)property!.GetValue(parameter)!;
                property = signatureParameterType.GetProperty("SuffixDisplayParts");
                result.SuffixDisplayParts = (IList)property!.GetValue(parameter)!;
                property = signatureParameterType.GetProperty("DisplayParts");
                result.DisplayParts = (IList)property!.GetValue(parameter)!;
                property = signatureParameterType.GetProperty("SelectedDisplayParts");
                result.SelectedDisplayParts = (IList)property!.GetValue(parameter)!;
                property = signatureParameterType.GetProperty("DocumentationFactory");
                result.DocumentationFactory =
                    (Func<CancellationToken, IEnumerable>)property!.GetValue(parameter)!;
                return result;
            }

            /// <summary>
            /// Copies properties the same way as CreateHelpParameter, and also converts the nested
            /// Parameters collection.
            /// </summary>
            private SignatureHelpItem CreateHelpItem(object item)
            {
                var result = new SignatureHelpItem();
                PropertyInfo property = signatureItemType!.GetProperty("IsVariadic");
                result.IsVariadic = (bool)property!.GetValue(item)!;
                property = signatureItemType.GetProperty("PrefixDisplayParts");
                result.PrefixDisplayParts = (IList)property!.GetValue(item)!;
                property = signatureItemType.GetProperty("SuffixDisplayParts");
                result.SuffixDisplayParts = (IList)property!.GetValue(item)!;
                property = signatureItemType.GetProperty("SeparatorDisplayParts");
                result.SeparatorDisplayParts = (IList)property!.GetValue(item)!;
                property = signatureItemType.GetProperty("DescriptionParts");
                result.DescriptionParts = (IList)property!.GetValue(item)!;
                property = signatureItemType.GetProperty("DocumentationFactory");
                result.DocumentationFactory =
                    (Func<CancellationToken, IEnumerable>)property!.GetValue(item)!;
                property = signatureItemType.GetProperty("Parameters");
                result.Parameters = CreateHelpParameters((IEnumerable)property!.GetValue(item)!);
                return result;
            }

            /// <summary>
            /// Converts each element of Roslyn's Items collection, keeping Roslyn's order so that
            /// SelectedItemIndex still points at the same signature.
            /// </summary>
            private IList<SignatureHelpItem> CreateHelpItems(IEnumerable items)
            {
                var result = new List<SignatureHelpItem>();
                foreach (var item in items)
                    result.Add(CreateHelpItem(item));
                return result;
            }

            /// <summary>
            /// Reads the span straight from the reflected result. It unboxes directly because
            /// Roslyn's result uses the same TextSpan type this file imports.
            /// </summary>
            private TextSpan GetApplicableSpan(object items)
            {
                var property = signatureItemsType!.GetProperty("ApplicableSpan");
                return (TextSpan)property!.GetValue(items)!;
            }

            /// <summary>
            /// Maps SemanticParameterIndex to ArgumentIndex and SyntacticArgumentCount to
            /// ArgumentCount. The other values are copied under their own names.
            /// </summary>
            private SignatureHelpItems CreateHelpItems(object items)
            {
                var result = new SignatureHelpItems();
                PropertyInfo property = signatureItemsType!.GetProperty("ApplicableSpan");
                result.ApplicableSpan = (TextSpan)property!.GetValue(items)!;
                property = signatureItemsType!.GetProperty("SemanticParameterIndex");
                result.ArgumentIndex = (int)property!.GetValue(items)!;
                property = signatureItemsType!.GetProperty("SyntacticArgumentCount");
                result.ArgumentCount = (int)property!.GetValue(items)!;
                property = signatureItemsType!.GetProperty("ArgumentName");
                result.ArgumentName = (string)property!.GetValue(items)!;
                property = signatureItemsType!.GetProperty("SelectedItemIndex");
                result.SelectedItemIndex = (int?)property!.GetValue(items);
                property = signatureItemsType!.GetProperty("Items");
                result.Items = CreateHelpItems((IEnumerable)property!.GetValue(items)!);
                return result;
            }
        }

        /// <summary>
        /// Static, so the cache is shared by every SignatureHelpProvider instance. It is keyed by
        /// the project language string, and LoadProvider's lock guards it.
        /// </summary>
        private static IDictionary<string, AggregateSignatureHelpProvider> providers =
            new Dictionary<string, AggregateSignatureHelpProvider>();

        /// <summary>
        /// Gets information about signature help items to be provided at the specified position in the
        /// document.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="position">The position.</param>
        /// <param name="triggerInfo">Additional information about what triggered signature help.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>
        /// Information about available signature help items.
        /// </returns>
        public ISignatureHelpItems GetItems(
            Document document,
            int position,
            SignatureHelpTriggerInfo triggerInfo,
            CancellationToken cancellationToken = default)
        {
            // For example, a C# project reports LanguageNames.CSharp, which selects the C#
            // Features assembly.
            string language = document.Project.Language;
            // LoadProvider always returns an aggregate. A language without providers yields null
            // from the aggregate's own GetItems.
            AggregateSignatureHelpProvider provider = LoadProvider(language);
            return provider != null ?
                provider.GetItems(document, position, triggerInfo, cancellationToken) : null;
        }

        /// <summary>
        /// The aggregate is built inside the lock, so concurrent first calls for a language create
        /// only one, and the others wait for its reflection scan. An aggregate that found no
        /// providers is cached too, so loading is not retried.
        /// </summary>
        private static AggregateSignatureHelpProvider LoadProvider(string language)
        {
            AggregateSignatureHelpProvider result;
            lock (providers)
            {
                if (!providers.TryGetValue(language, out result))
                {
                    result = new AggregateSignatureHelpProvider(language);
                    providers[language] = result;
                }
            }
            return result;
        }
    }
}
