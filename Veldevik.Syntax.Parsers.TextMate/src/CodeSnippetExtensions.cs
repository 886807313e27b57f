using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Veldevik.Syntax.CodeCompletion;
using TextMateSharp.Grammars;

namespace Veldevik.Syntax.Parsers.TextMate
{
    /// <summary>
    /// Provides extension methods for <see cref="LanguageSnippets"/>.
    /// </summary>
    public static class CodeSnippetExtensions
    {
        private const string DelimStr = "dummydelim";

        /// <summary>
        /// Fills <see cref="ICodeSnippetsProvider"/> object with members contained in
        /// a collection of <see cref="LanguageSnippets"/>.
        /// </summary>
        /// <param name="provider">The provider.</param>
        /// <param name="languageSnippets">The list of languange snippets.</param>
        /// <param name="imageIndex">A value which indicates the image index of the icon
        /// to be displayed at the left side of the inserted code snippet.</param>
        public static void FillMembers(
            this ICodeSnippetsProvider provider,
            LanguageSnippets languageSnippets,
            int imageIndex)
        {
            foreach (string key in languageSnippets.Snippets.Keys)
            {
                LanguageSnippet snippet = languageSnippets.Snippets[key];

                if (snippet.Body is null)
                    continue;

                CodeSnippet csnippet = new();
                csnippet.Header.Title = key;
                csnippet.Header.Shortcut = key;
                csnippet.Header.Description = snippet.Description;

                StringBuilder sb = new StringBuilder();
                AppendSnippetCode(sb, csnippet, snippet.Body);
                csnippet.Code.Code = sb.ToString();
                csnippet.Code.Delimiter = "$";
                csnippet.ImageIndex = imageIndex;

                provider.Add(csnippet);
            }
        }

        private static void AppendSnippetCode(
            StringBuilder sb,
            CodeSnippet snippet,
            string[] code)
        {
            // body is an array of strings
            foreach (string line in code)
            {
                string lineToScan = line.Replace("$0", string.Empty);

                // Variables such as $TM_SELECTED_TEXT have no value here and are dropped.
                lineToScan = Regex.Replace(lineToScan, @"\$(TM_[A-Z_]+|\{TM_[A-Z_]+(:[^${}]*)?\})", string.Empty);
                string pattern = @"(\$\{[0-9]+:)([A-Za-z_][A-Za-z0-9_]*)(\})";

                Regex regex = new(
                    pattern,
                    RegexOptions.Singleline | RegexOptions.Compiled);

                var matches = regex?.Matches(lineToScan);

                if (matches is not null)
                {
                    foreach (Match match in matches)
                    {
                        if (match.Success)
                        {
                            if (match.Groups is not null && match.Groups.Count > 2)
                            {
                                ICodeSnippetDeclaration declaration =
                                    snippet.Declarations.Count == 0 ?
                                    snippet.Declarations.AddDeclaration() :
                                    snippet.Declarations[0];

                                string id = match.Groups[2].Value;

                                bool exists = declaration.Literals.Where(
                                    e => string.Compare(e.ID, id, true) == 0).Any();

                                if (!exists)
                                {
                                    var snippetLiteral = new CodeSnippetLiteral();
                                    snippetLiteral.ID = id;
                                    snippetLiteral.Default = id;
                                    declaration.Literals.Add(snippetLiteral);
                                }
                            }
                        }
                    }
                }

                lineToScan = Regex.Replace(lineToScan, pattern, $"{DelimStr}$2{DelimStr}");

                // Tab stops without a name ($1, ${1}, ${1:}) are dropped, other default texts stay as
                // plain text, and an escaped dollar becomes the doubled delimiter.
                lineToScan = Regex.Replace(lineToScan, @"\$\{[0-9]+:?\}|\$[0-9]+", string.Empty);
                lineToScan = Regex.Replace(lineToScan, @"\$\{[0-9]+:([^${}]*)\}", "$1");
                lineToScan = lineToScan.Replace(@"\$", DelimStr + DelimStr);
                lineToScan = lineToScan.Replace(DelimStr, "$");

                sb.AppendLine(lineToScan);
            }
        }
    }
}
