using System;
using System.Drawing;

namespace Veldevik.Syntax
{
    /// <summary>
    /// What code completion is asked for. Some values have two names, one per caller:
    /// <see cref="CompleteWordPressed"/> is <see cref="CompleteWord"/>, <see cref="ListMembersNonDot"/> is
    /// <see cref="ListMembersNoDot"/>, <see cref="Snippets"/> is <see cref="CodeSnippets"/>.
    /// </summary>
    public enum CodeCompletionType
    {
        None,
        /// <summary>A character was typed; <see cref="CodeCompletionArgs.KeyChar"/> holds it.</summary>
        CharsTyped,
        /// <summary>Completion was invoked without typing (e.g. inside an attribute).</summary>
        Invoke,
        /// <summary>Complete the word at the caret (e.g. Ctrl+Space).</summary>
        CompleteWord,
        CompleteWordPressed = CompleteWord,
        ListMembers,
        ListMembersNoDot,
        ListMembersNonDot = ListMembersNoDot,
        ListMember,
        ExtendedListMembers,
        List,
        ListWord,
        AutoList,
        Full,
        SingleQualifier,
        DotMembers,
        DotMembersAndParameterInfo,
        SquareBracketMembers,
        ParameterInfo,
        ExtendedParameterInfo,
        ParameterTip,
        Params,
        MethodParameters,
        MethodDeclaration,
        MethodInvocation,
        QuickInfo,
        TipInfo,
        AttributeValue,
        Tags,
        XmlTag,
        XmlComment,
        XmlCommentBegin,
        XmlCommentParams,
        Types,
        Type,
        CodeSnippets,
        Snippets = CodeSnippets,
        OpenPair,
        AutoClose,
        AutoCompleteBraces,
        Char,
        Comment,
        String,
        StringIncluding,
    }

    /// <summary>
    /// What a code-completion request found: a member list, a brace, a comment template, snippets...
    /// </summary>
    public interface ICodeCompletionProvider
    {
        int Count { get; }
    }

    /// <summary>
    /// Carries a code-completion request from the editor to the parser and its answer back:
    /// the parser sets <see cref="Provider"/>, the positions and <see cref="NeedShow"/>.
    /// </summary>
    public class CodeCompletionArgs : EventArgs
    {
        public CodeCompletionType CompletionType { get; set; }

        /// <summary>
        /// Gets or sets the typed character, or '\0'.
        /// </summary>
        public char KeyChar { get; set; }

        /// <summary>
        /// Gets or sets the name to complete (the word at the caret).
        /// </summary>
        public string CompletionName { get; set; }

        /// <summary>
        /// Gets or sets the start of the text that an accepted item replaces.
        /// </summary>
        public Point StartPosition { get; set; }

        /// <summary>
        /// Gets or sets the end of the text that an accepted item replaces.
        /// </summary>
        public Point EndPosition { get; set; }

        /// <summary>
        /// Gets or sets where the popup is shown.
        /// </summary>
        public Point DisplayPosition { get; set; }

        public ICodeCompletionProvider Provider { get; set; }

        public int SelIndex { get; set; } = -1;

        public bool NeedShow { get; set; }

        /// <summary>
        /// Gets or sets the delay in milliseconds before the popup shows.
        /// </summary>
        public int Interval { get; set; } = SyntaxConsts.DefaultCompletionDelay;

        /// <summary>
        /// Gets or sets a value indicating whether the provider is shown as a tooltip instead of a list.
        /// </summary>
        public bool ToolTip { get; set; }

        public bool AllowAsync { get; set; }

        public bool Handled { get; set; }

        public bool NeedReparse { get; set; }

        public bool NeedSmartIndent { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the parser sends the filled args to its notifiers (for asynchronous completion).
        /// </summary>
        public bool Notify { get; set; }
    }
}
