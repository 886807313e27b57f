using Veldevik.Syntax;

namespace Veldevik.Editor
{
    /// <summary>
    /// The search and code completion actions of <see cref="EventHandlers"/>.
    /// </summary>
    public partial class EventHandlers
    {
        partial void InitSearchHandlers()
        {
            // The flag asks for the replace form of the dialog: false from Find, true from
            // Replace.
            FindEvent = () => owner.ShowFindDialog(false);
            ReplaceEvent = () => owner.ShowFindDialog(true);
            FindNextEvent = () => owner.FindNext();
            FindPreviousEvent = () => owner.FindPrevious();
            // true searches forward and false backward, matching the next and previous pair above.
            FindNextSelectedEvent = () => owner.FindSelected(true);
            FindPreviousSelectedEvent = () => owner.FindSelected(false);
            InitIncrementalSearchEvent = () => owner.StartIncrementalSearch(false);
            InitReverseIncrementalSearchEvent = () => owner.StartIncrementalSearch(true);
            // XOR flips only this flag. The other search options keep their state, and a second
            // press restores the first.
            ToggleMatchCaseEvent = () => owner.SearchOptions ^= SearchOptions.MatchCase;
            ToggleWholeWordEvent = () => owner.SearchOptions ^= SearchOptions.WholeWord;
            ToggleRegularExpressionsEvent = () => owner.SearchOptions ^= SearchOptions.RegularExpressions;
            ToggleSearchUpEvent = () => owner.SearchOptions ^= SearchOptions.SearchUp;
            // A method group, bound to this owner when the handlers are set.
            GotolineEvent = owner.ShowGotoLineDialog;
        }

        partial void InitCodeCompletionHandlers()
        {
            ListMembersEvent = () => owner.CodeCompletion(CodeCompletionType.ListMembers);
            CompleteWordEvent = () => owner.CodeCompletion(CodeCompletionType.CompleteWord);
            ParameterInfoEvent = () => owner.CodeCompletion(CodeCompletionType.ParameterInfo);
            QuickInfoEvent = () => owner.CodeCompletion(CodeCompletionType.TipInfo);
            CodeSnippetsEvent = () => owner.CodeCompletion(CodeCompletionType.CodeSnippets);
            CompleteCodeActions = owner.ShowCodeActions;
        }
    }
}
