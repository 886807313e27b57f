using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Veldevik.Common;
using Veldevik.Editor.CodeCompletion;
using Veldevik.Syntax;
using Veldevik.Syntax.CodeCompletion;

namespace Veldevik.Editor
{
    /// <summary>
    /// Code completion of the editor: the parser's <see cref="CodeCompletionArgs.Provider"/> is shown in
    /// <see cref="CodeCompletionBox"/> at the caret, or in a tool tip for parameter info and quick info.
    /// </summary>
    public partial class SyntaxEdit
    {
        private CodeCompletionBox codeCompletionBox;
        private ToolTip codeCompletionToolTip;
        private Point codeCompletionStart;
        private Dictionary<IListMember, ICodeActionItem> codeActions;
        private CodeCompletionFollower codeCompletionFollower;
        private bool codeCompletionToolTipShown;
        private (CodeCompletionArgs Args, CodeCompletionType Type) codeCompletionRequest;

        /// <summary>
        /// Gets the completion list shown at the caret.
        /// </summary>
        public CodeCompletionBox CodeCompletionBox
        {
            get
            {
                if (codeCompletionBox == null)
                {
                    codeCompletionBox = new CodeCompletionBox();
                    codeCompletionBox.Accepted += (s, e) => AcceptCodeCompletion();
                    Controls.Add(codeCompletionBox);
                }

                return codeCompletionBox;
            }
        }

        /// <summary>
        /// Asks the parser of <see cref="Source"/> for code completion at the caret and shows what it gives:
        /// a list of members or snippets in <see cref="CodeCompletionBox"/>, parameter info or quick info in a tool tip.
        /// With <see cref="CodeCompletionType.CompleteWord"/> a single member that starts with the word is inserted at once.
        /// A parser that answers in the background sends its filled args through <see cref="Source"/> later.
        /// </summary>
        /// <param name="type">The completion asked for; <see cref="CodeCompletionType.CharsTyped"/> lets the parser choose by <paramref name="keyChar"/>.</param>
        /// <param name="keyChar">The char typed, for <see cref="CodeCompletionType.CharsTyped"/>.</param>
        /// <returns>true if the parser has answered at once with something to show.</returns>
        public bool CodeCompletion(CodeCompletionType type, char keyChar = '\0')
        {
            HookCodeCompletion();
            codeActions = null;
            var lexer = source.Lexer;
            if (lexer == null)
                return false;

            var (start, end) = WordBoundsAt(Position);
            var args = new CodeCompletionArgs
            {
                CompletionType = type,
                KeyChar = keyChar,
                CompletionName = source.GetText(start, Position),
                StartPosition = start,
                EndPosition = end,
                DisplayPosition = Position,
                AllowAsync = true,
                Notify = true,
            };

            codeCompletionRequest = (args, type);
            lexer.CodeCompletion(source.Lines[Position.Y], null, Position, true, args);
            return ShowCodeCompletion(args);
        }

        // Shows the answer of the parser to the last request; an answer to an older one, or to a closed one, is dropped.
        private bool ShowCodeCompletion(CodeCompletionArgs args)
        {
            var type = codeCompletionRequest.Type;
            if (codeCompletionRequest.Args != args || !args.NeedShow || args.Provider == null)
                return false;

            codeCompletionRequest = default;
            switch (args.Provider)
            {
                case QuickInfo quickInfo:
                    return ShowCodeCompletionToolTip(quickInfo.Text);
                case IListMembers list when args.ToolTip || args.CompletionType == CodeCompletionType.ParameterInfo || list is ParameterInfo:
                    return ShowCodeCompletionToolTip(GetParameterInfoText(list, args.SelIndex));
                case IListMembers list:
                    return ShowCodeCompletionList(list, args.SelIndex, args.StartPosition, type == CodeCompletionType.CompleteWord);
                case ICodeSnippetsProvider snippets:
                    return ShowCodeCompletionList(GetSnippetMembers(snippets), -1, WordBoundsAt(Position).Start, type == CodeCompletionType.CompleteWord);
                case BraceInfo brace:
                    // The closing brace goes after the caret, which stays where the brace text marks it.
                    var at = Position;
                    InsertText(brace.Brace.Replace(SyntaxConsts.DefaultCaretAndSelectSymbol.ToString(), string.Empty));
                    Position = new Point(at.X + Math.Max(0, brace.Brace.IndexOf(SyntaxConsts.DefaultCaretAndSelectSymbol)), at.Y);
                    return true;
                case CommentInfo comment:
                    // The template replaces the typed comment start; its lines take the line's indent, the caret goes to its '|'.
                    var indent = source.Lines[args.StartPosition.Y].Substring(0, args.StartPosition.X);
                    var template = comment.Text.Replace("\r\n", "\n").Replace("\n", "\n" + indent);
                    int caret = template.IndexOf(SyntaxConsts.DefaultCaretSymbol);
                    var lines = template.Substring(0, caret).Split('\n');
                    source.Replace(args.StartPosition, args.EndPosition, template.Remove(caret, 1));
                    Position = new Point(lines.Length == 1 ? args.StartPosition.X + caret : lines[lines.Length - 1].Length, args.StartPosition.Y + lines.Length - 1);
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Lists the parser's code fixes for the syntax error at the caret and its refactorings of the selection;
        /// the chosen one is applied.
        /// </summary>
        public async void ShowCodeActions()
        {
            HookCodeCompletion();
            var lexer = source.Lexer;
            if (lexer == null)
                return;

            var (start, end) = GetSelection();
            var error = source.SyntaxErrors.FirstOrDefault(x => x.Range != null
                && ComparePositions(x.Range.StartPoint, Position) <= 0 && ComparePositions(x.Range.EndPoint, Position) >= 0);
            var items = new List<ICodeActionItem>();
            if (error != null)
                items.AddRange((await lexer.GetCodeFixesAsync(error, false, CancellationToken.None)).Select(x => new CodeActionItem { CodeFix = x }));
            items.AddRange((await lexer.GetCodeRefactorsAsync(start, end, false, CancellationToken.None))
                .SelectMany(x => x.Children.Any() ? x.Children : new[] { x }).Select(x => new CodeActionItem { CodeRefactor = x }));
            if (items.Count == 0 || IsDisposed)
                return;

            var members = new ListMembers();
            codeActions = new Dictionary<IListMember, ICodeActionItem>();
            foreach (var item in items)
            {
                var member = members.AddListMember();
                member.Name = item.Name;
                member.Description = item.Description;
                codeActions[member] = item;
            }

            ShowCodeCompletionList(members, 0, Position, false);
        }

        /// <summary>
        /// Hides the completion list and the completion tool tip.
        /// </summary>
        public void CloseCodeCompletion()
        {
            codeCompletionRequest = default;
            codeCompletionToolTip?.Hide(this);
            codeCompletionToolTipShown = false;
            if (codeCompletionBox != null && codeCompletionBox.Visible)
            {
                codeCompletionBox.Visible = false;
                source.RemoveNotifier(codeCompletionFollower);
                codeCompletionBox.Provider?.OnClosePopup(new ClosingEventArgs(codeCompletionBox.Provider, false, '\0'));
            }
        }

        /// <summary>
        /// Inserts the selected item of <see cref="CodeCompletionBox"/> in place of the typed word (or applies
        /// the selected code action) and hides the list. The provider's <see cref="IListMembers.ClosePopup"/> handlers
        /// may change what is inserted and where (<see cref="ClosingEventArgs"/>).
        /// </summary>
        /// <param name="keyChar">The typed char that accepts the item, or '\0'.</param>
        /// <returns>true if <paramref name="keyChar"/> is not to be typed.</returns>
        public bool AcceptCodeCompletion(char keyChar = '\0')
        {
            var box = CodeCompletionBox;
            var provider = box.Provider;
            var item = box.SelectedItem;
            if (!box.Visible || item == null)
                return false;

            box.Visible = false;
            source.RemoveNotifier(codeCompletionFollower);
            provider.SelIndex = provider.IndexOf(item);
            var closing = new ClosingEventArgs(provider, true, keyChar);
            provider.OnClosePopup(closing);
            if (!closing.Accepted)
                return false;

            if (codeActions != null && codeActions.TryGetValue(item, out var action))
            {
                (action.CustomData as IApplicableCodeAction)?.ApplyAsync();
                return false;
            }

            // With UseTextAndInsertText the word becomes Text, and InsertText goes in at InsertPosition (after the word).
            var text = ((closing.UseTextAndInsertText ? closing.Text : closing.InsertText ?? closing.Text) ?? string.Empty).Replace("\r\n", "\n");
            int caret = text.IndexOf(SyntaxConsts.DefaultCaretSymbol);
            var start = codeCompletionStart;
            var end = Position.Y == start.Y ? WordBoundsAt(Position).End : Position;
            selectionAnchor = null;
            var last = closing.UseTextAndInsertText && closing.InsertText != null
                ? source.Replace(closing.InsertPosition, closing.InsertPosition, closing.InsertText.Replace("\r\n", "\n")) : Point.Empty;
            var after = source.Replace(start, new Point(Math.Max(end.X, start.X), start.Y), caret >= 0 ? text.Remove(caret, 1) : text);
            if (caret >= 0)
            {
                var before = text.Substring(0, caret).Split('\n');
                after = before.Length == 1 ? new Point(start.X + caret, start.Y) : new Point(before[before.Length - 1].Length, start.Y + before.Length - 1);
            }

            if (closing.NeedSmartFormat)
            {
                Select(start, ComparePositions(last, after) > 0 ? last : after);
                KeyList.Handlers.FormatSelectionEvent();
                selectionAnchor = null;
            }

            Position = after;
            Invalidate();
            return closing.SkipKeyChar;
        }

        // A typed char that the parser takes for a completion char starts completion, unless the list shown follows the typing.
        private void CodeCompletionCharTyped(char ch)
        {
            int interval = 0;
            if (source.Lexer != null && codeCompletionBox?.Visible != true && source.Lexer.IsCodeCompletionChar(ch, 0, ref interval))
                CodeCompletion(CodeCompletionType.CharsTyped, ch);
        }

        // Closes what is shown; the first time, starts following the keys and the text.
        private void HookCodeCompletion()
        {
            CloseCodeCompletion();
            if (codeCompletionFollower == null)
            {
                codeCompletionFollower = new CodeCompletionFollower(this);
                KeyDown += CodeCompletionKeyDown;
            }
        }

        private bool ShowCodeCompletionList(IListMembers list, int selIndex, Point start, bool completeWord)
        {
            if (list is ListMembers members && members.NeedSort)
                list.Sort();

            codeCompletionStart = start.Y == Position.Y && start.X <= Position.X ? start : WordBoundsAt(Position).Start;
            var box = CodeCompletionBox;
            box.SetProvider(list, selIndex, source.GetText(codeCompletionStart, Position));
            box.Visible = true;
            source.AddNotifier(codeCompletionFollower);
            if (completeWord && box.Items.Count == 1)
            {
                AcceptCodeCompletion();
                return true;
            }

            var caret = CodeCompletionPoint(codeCompletionStart);
            box.Location = new Point(Math.Max(0, Math.Min(caret.X, ClientSize.Width - box.Width)),
                caret.Y + LineHeight + box.Height <= ClientSize.Height || caret.Y < box.Height ? caret.Y + LineHeight : caret.Y - box.Height);
            box.BringToFront();
            return true;
        }

        private bool ShowCodeCompletionToolTip(string text)
        {
            if (string.IsNullOrEmpty(text))
                return false;

            codeCompletionToolTip ??= new ToolTip();
            codeCompletionToolTipShown = true;
            var caret = CodeCompletionPoint(Position);
            codeCompletionToolTip.Show(HtmlToText(text), this, caret.X, caret.Y + LineHeight);
            return true;
        }

        // A language server answers in HTML (tags, <br/>, &lt;...), shown as text: a line break for each <br/> and paragraph,
        // no tags, entities decoded. Text without these is plain text and stays as it is.
        private static string HtmlToText(string text)
        {
            if (!Regex.IsMatch(text, @"<br\s*/?>|</[a-z]\w*>|&(lt|gt|amp|quot|#\d+);", RegexOptions.IgnoreCase))
                return text;
            text = Regex.Replace(text, @"<br\s*/?>|</p>", "\n", RegexOptions.IgnoreCase);
            return WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", string.Empty)).Trim();
        }

        private Point CodeCompletionPoint(Point position) =>
            new Point(GutterWidth + (CharToColumn(source.Lines[position.Y], position.X) * CharWidth), (DisplayLines.LineToDisplay(position.Y) - TopLine) * LineHeight);

        private static string GetParameterInfoText(IListMembers list, int selIndex)
        {
            var item = selIndex >= 0 && selIndex < list.Count ? list[selIndex] : list.SelectedItem ?? list.FirstOrDefault();
            if (item == null)
                return null;

            var member = item as ListMember;
            var text = (member?.DisplayText ?? item.Name) + (member?.GetParamText(false) ?? string.Empty);
            if (list.Count > 1)
                text = $"{list.IndexOf(item) + 1} of {list.Count}  {text}";
            return string.IsNullOrEmpty(item.Description) ? text : text + "\n" + item.Description;
        }

        private IListMembers GetSnippetMembers(ICodeSnippetsProvider snippets)
        {
            var line = source.Lines[Position.Y];
            var indent = snippets.UseIndent ? line.Substring(0, line.Length - line.TrimStart().Length) : string.Empty;
            var members = new ListMembers { Images = snippets.Images };
            foreach (var snippet in snippets)
            {
                var code = (snippet.Code.Code ?? string.Empty).Replace("\r\n", "\n").Replace("\n", "\n" + indent);
                var delimiter = snippet.Code.Delimiter;
                foreach (var literal in snippet.Declarations.SelectMany(x => x.Literals))
                    code = code.Replace(delimiter + literal.ID + delimiter, literal.Default);
                code = code.Replace(delimiter + "end" + delimiter, SyntaxConsts.DefaultCaretSymbol.ToString())
                    .Replace(delimiter + "selected" + delimiter, string.Empty).Replace(delimiter + delimiter, delimiter);
                var member = members.AddListMember();
                member.Name = snippet.Header.Shortcut ?? snippet.Header.Title;
                member.Description = snippet.Header.Description ?? snippet.Header.Title;
                member.ImageIndex = snippet.ImageIndex;
                member.InsertText = code;
            }

            return members;
        }

        private void CodeCompletionKeyDown(object sender, KeyEventArgs e)
        {
            if (!e.Handled && e.KeyData == Keys.Escape && codeCompletionToolTipShown)
            {
                CloseCodeCompletion();
                e.SuppressKeyPress = true;
            }

            if (e.Handled || codeCompletionBox == null || !codeCompletionBox.Visible)
                return;

            switch (e.KeyData)
            {
                case Keys.Up:
                case Keys.Down:
                    codeCompletionBox.MoveSelection(e.KeyData == Keys.Up ? -1 : 1);
                    break;
                case Keys.PageUp:
                case Keys.PageDown:
                    codeCompletionBox.MoveSelection((e.KeyData == Keys.PageUp ? -1 : 1) * codeCompletionBox.VisibleItemCount);
                    break;
                case Keys.Enter:
                case Keys.Tab:
                    AcceptCodeCompletion();
                    break;
                case Keys.Escape:
                    CloseCodeCompletion();
                    break;
                default:
                    return;
            }

            e.SuppressKeyPress = true;
        }

        // Follows the typing while the list is shown: filters it by the typed part of the word, and hides it
        // when the caret leaves the word.
        private void FollowCodeCompletion()
        {
            if (!codeCompletionBox.Visible)
                return;

            var typed = Position.Y == codeCompletionStart.Y && Position.X >= codeCompletionStart.X
                ? source.GetText(codeCompletionStart, Position) : null;
            if (typed == null || typed.Any(x => !IsWordChar(x)))
                CloseCodeCompletion();
            else if (typed != codeCompletionBox.Filter)
                codeCompletionBox.Filter = typed;
        }

        private class CodeCompletionFollower : INotifier
        {
            private readonly SyntaxEdit owner;

            public CodeCompletionFollower(SyntaxEdit owner) => this.owner = owner;

            public void Notification(object sender, EventArgs e)
            {
                if (owner.IsHandleCreated && owner.InvokeRequired)
                    owner.BeginInvoke(new Action(owner.FollowCodeCompletion));
                else
                    owner.FollowCodeCompletion();
            }
        }
    }
}
