/*
 * Supplies code completion for TextMate parsing: listing requests become a list of every token key
 * followed by the snippets of the parser's language definition. Snippet providers are built once
 * per language and cached for later requests. Image strips for normal and high-DPI displays are
 * loaded from embedded resources at construction, and the two index constants select entries in
 * those strips.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using Veldevik.Common;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Lexer;
using TextMateSharp.Grammars;
using TextMateSharp.Themes;

namespace Veldevik.Syntax.Parsers.TextMate
{
    public class TextMateRepository : CodeCompletionRepository, ITextMateRepository
    {
        /// <summary>
        /// Image strip positions for token and snippet entries; AddMember also stores the index as
        /// the member type.
        /// </summary>
        private const int GenericImageIndex = 0;
        private const int SnippetImageIndex = 1;
        private TextMateParser parser;
        private IDisposable internalImages;
        private IDisposable internalImagesHighDpi;
        private IDictionary<string, ICodeSnippetsProvider>
            codeSnippets = new Dictionary<string, ICodeSnippetsProvider>();

        public TextMateRepository(
            TextMateParser parser,
            bool caseSensitive,
            ISyntaxTree syntaxTree)
            : base(caseSensitive, syntaxTree)
        {
            this.parser = parser;
            // Loading here fixes Images and ImagesHighDpi at construction; they stay null if no
            // loader function is set.
            LoadImages();
        }

        public override IDisposable Images => internalImages;

        public override IDisposable ImagesHighDpi => internalImagesHighDpi;

        public override bool IsStructureGuideNode(ISyntaxNode node, out IRange range)
        {
            // Every node is treated as a structure guide node spanning its whole range.
            range = node.Range;
            return true;
        }

        public virtual void CodeCompletion(
            CodeCompletionArgs e,
            string text,
            Point position,
            IDictionary<string, string> tokens)
        {
            // Only the four listing types are handled; any other type leaves e unchanged.
            switch (e.CompletionType)
            {
                case CodeCompletionType.ListMembers:
                case CodeCompletionType.CompleteWord:
                case CodeCompletionType.ListMembersNoDot:
                case CodeCompletionType.ListWord:
                    ListMembers(e, text, position, tokens);
                    break;
            }
        }

        public virtual void ListMembers(
            CodeCompletionArgs e,
            string text,
            Point position,
            IDictionary<string, string> tokens)
        {
            var members = new ListMembers();

            foreach (var token in tokens.Keys)
            {
                var m = new ListMember();
                m.Name = token;
                m.ImageIndex = GenericImageIndex;
                members.Add(m);

                // Walks back over letters, digits and underscores to the start of the word: for
                // "foo.bar_1" with X 9 it stops at 4, just after the dot. The walk is repeated for
                // each token with the same result, so StartPosition stays unset when tokens is
                // empty.
                var x = position.X;
                while (x > 0 && x <= text.Length && (char.IsLetterOrDigit(text[x - 1]) || text[x - 1] == '_'))
                {
                    x--;
                }

                e.StartPosition = new Point(x, position.Y);
            }

            // An empty filter appends every snippet of the current file type after the tokens.
            FillSnippets(members, string.Empty);

            members.Images = ScaledImages;
            e.Provider = members;
            e.NeedShow = members.Count > 0;
        }

        public override ICodeSnippetsProvider GetCodeSnippets(string language)
        {
            // Builds and caches the provider on first request; a missing parser, language
            // definition or snippet set still caches an empty provider.
            if (!codeSnippets.TryGetValue(language, out var result))
            {
                result = new CodeSnippets();
                LanguageSnippets snippets = parser?.LanguageDefinition?.Snippets;

                if (snippets != null)
                    result.FillMembers(snippets, SnippetImageIndex);
                codeSnippets[language] = result;
            }

            // Images and indentation are reapplied on every call, including cache hits.
            result.Images = ScaledImages;
            result.UseIndent = true;
            return result;
        }

        protected override void LoadImages()
        {
            if (LoadImagesFunc is null)
                return;

            var assembly = typeof(TextMateRepository).Assembly;
            internalImages = LoadImagesFunc(
                assembly,
                $"Veldevik.Syntax.Parsers.TextMate.Images.TextMateImagesAlpha{ImagesResourceNameSuffix}.png");
            internalImagesHighDpi = LoadImagesFunc(
                assembly,
                $"Veldevik.Syntax.Parsers.TextMate.Images.TextMateImagesAlphaHighDpi{ImagesResourceNameSuffix}.png");
        }

        protected virtual void FillSnippets(IListMembers members, string filter)
        {
            var snippets = GetCodeSnippets(parser.Scheme.FileType);

            foreach (CodeSnippet snippet in snippets)
            {
                string title = snippet.Header.Title;
                // An empty filter matches all; otherwise the title must equal the filter, ignoring
                // case when the repository is not case-sensitive.
                if (filter == string.Empty || string.Compare(title, filter, !CaseSensitive) == 0)
                    FillSnippet(members, title, SnippetImageIndex);
            }
        }

        protected virtual void FillSnippet(IListMembers members, string name, int index)
        {
            // The base class check decides whether the snippet name may be added to the list.
            if (CanAddMember(
                 members,
                 MemberAttribute.None,
                 name,
                 index,
                 false))
                AddMember(members, name, index);
        }

        protected override IListMember AddMember(IListMembers members, string name, int index)
        {
            var result = members.AddListMember();
            result.Name = name;
            // The member type mirrors the image index, so snippet entries carry type 1.
            result.MemberType = index;
            result.ImageIndex = index;
            return result;
        }
    }
}
