/*
 * Represents one LSP completion entry in a completion list and assigns it a display category based
 * on its LSP completion item kind. Only the constructor that takes a kind sets the category; it
 * maps the kind to a category, creating and caching one per kind on first use. GetParamText builds
 * the parenthesised parameter list and can highlight the parameter at CurrentParamIndex.
 */
using System.Collections.Generic;

using Veldevik.Syntax.CodeCompletion;

using OmniSharp.Extensions.LanguageServer.Protocol.Models;

using static Veldevik.Common.StringConsts;

namespace Veldevik.Syntax.Parsers.Lsp
{
    /// <summary>
    /// Implements <see cref="IListMember"/> interface for LSP.
    /// </summary>
    public class LspListMember : ListMember
    {
        /// <summary>
        /// Shared by every instance and returned for any kind that has no case in GetCategory, so
        /// unmapped kinds never reach the cache.
        /// </summary>
        private static CodeCompletionCategory uncategorized
            = new CodeCompletionCategory("Uncategorized", "Uncategorized");
        /// <summary>
        /// Per-instance cache from kind to category, filled lazily by AddCategory.
        /// </summary>
        private Dictionary<CompletionItemKind, CodeCompletionCategory>?
            categories = new Dictionary<CompletionItemKind, CodeCompletionCategory>();

        /// <summary>
        /// Initializes a new instance of the <see cref="LspListMember"/> class.
        /// </summary>
        public LspListMember()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LspListMember"/> class.
        /// </summary>
        public LspListMember(IListMembers owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LspListMember"/> class.
        /// </summary>
        public LspListMember(IListMembers owner, CompletionItemKind kind)
            : base(owner)
        {
            RetrieveCategory(kind);
        }

        /// <summary>
        /// Gets or sets a value indicating whether this member is selected.
        /// </summary>
        public bool Selected { get; set; }

        /// <inheritdoc/>
        public override string GetParamText(bool useFormatting)
        {
            // Stays empty when Parameters has no items, so an empty list yields an empty string
            // with no parentheses.
            string result = string.Empty;

            if (Parameters is not null)
            {
                string comma = ", ";

                for (int i = 0; i < Parameters.Count; i++)
                {
                    IParameterMember p = Parameters[i];
                    string s = p.Text;

                    // Only with formatting is the active parameter wrapped in the bold tags;
                    // without formatting every parameter is plain.
                    if (useFormatting && i == CurrentParamIndex)
                    {
                        s = SyntaxConsts.DefaultBoldTag + s + SyntaxConsts.DefaultBoldEndTag;
                    }

                    // Puts a separator between items but not before the first. For example,
                    // parameters "int a" and "string b" with CurrentParamIndex 1 and formatting
                    // give "(int a, " followed by "string b" wrapped in the bold tags, then ")".
                    result = result != string.Empty ? result + comma + s : s;
                }

                return result != string.Empty ? "(" + result + ")" : result;
            }
            else
                return base.GetParamText(useFormatting);
        }

        private CodeCompletionCategory GetCategory(CompletionItemKind kind)
        {
            // Returns the cached category for the key if there is one; otherwise it builds a
            // category, stores it and returns it.
            CodeCompletionCategory AddCategory(
                CompletionItemKind key,
                string categoryName,
                string categoryDisplayName)
            {
                if(categories is not null &&
                    categories.TryGetValue(key, out var result))
                    return result;

                // The sort order is the kind's numeric value minus one. LSP numbers kinds from 1,
                // so Text (1) gets order 0 and Class (7) gets order 6.
                result = new CodeCompletionCategory(key.ToString(),
                    categoryName,
                    categoryDisplayName,
                    (int)key - 1);

                categories?.Add(key, result);

                return result;
            }

            switch (kind)
            {
                case CompletionItemKind.Class:
                    return AddCategory(kind, "Classes", CategoryClasses);

                case CompletionItemKind.Struct:
                    return AddCategory(kind, "Structs", CategoryStructs);

                case CompletionItemKind.Constant:
                    return AddCategory(kind, "Constants", CategoryConstants);

                case CompletionItemKind.Snippet:
                    return AddCategory(kind, "Snippets", CategorySnippets);

                case CompletionItemKind.Enum:
                    return AddCategory(kind, "Enums", CategoryEnums);

                // Field and EnumMember have the same name and display text, but they are separate
                // cache keys and get different sort orders.
                case CompletionItemKind.Field:
                case CompletionItemKind.EnumMember:
                    return AddCategory(kind, "Fields", CategoryFields);

                case CompletionItemKind.Function:
                    return AddCategory(kind, "Functions", CategoryFunctions);

                // Constructor is shown under Methods like Method, but it has its own category
                // object with its own order.
                case CompletionItemKind.Constructor:
                    return AddCategory(kind, "Methods", CategoryMethods);

                case CompletionItemKind.Event:
                    return AddCategory(kind, "Events", CategoryEvents);

                case CompletionItemKind.Interface:
                    return AddCategory(kind, "Interfaces", CategoryInterfaces);

                case CompletionItemKind.Keyword:
                    return AddCategory(kind, "Keywords", CategoryKeywords);

                case CompletionItemKind.Method:
                    return AddCategory(kind, "Methods", CategoryMethods);

                case CompletionItemKind.Module:
                    return AddCategory(kind, "Modules", CategoryModules);

                case CompletionItemKind.Operator:
                    return AddCategory(kind, "Operators", CategoryOperators);

                case CompletionItemKind.Property:
                    return AddCategory(kind, "Properties", CategoryProperties);

                case CompletionItemKind.Reference:
                    return AddCategory(kind, "References", CategoryReferences);

                case CompletionItemKind.Text:
                    return AddCategory(kind, "Texts", CategoryTexts);

                case CompletionItemKind.TypeParameter:
                    return AddCategory(kind, "TypeParameters", CategoryTypeParameters);

                case CompletionItemKind.Unit:
                    return AddCategory(kind, "Units", CategoryUnits);

                case CompletionItemKind.Value:
                    return AddCategory(kind, "Values", CategoryValues);

                case CompletionItemKind.Variable:
                    return AddCategory(kind, "Variables", CategoryVariables);

                // Any kind without a case here, or one added to the protocol later, falls into the
                // shared uncategorized category.
                default:
                    return uncategorized;
            }
        }

        /// <summary>
        /// Overwrites the inherited Category; it is called only from the constructor that receives
        /// a kind.
        /// </summary>
        private void RetrieveCategory(CompletionItemKind kind)
        {
            Category = GetCategory(kind);
        }
    }
}
