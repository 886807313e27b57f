namespace Veldevik.Editor
{
    /// <summary>
    /// Represents the actions that a key list binds to keys; an action set here is bound by the next
    /// <see cref="KeyListCore.InitKeysAll"/> in place of the editor's own.
    /// </summary>
    public interface IEventHandlers
    {
        /// <summary>
        /// Gets or sets the "capitalize" action.
        /// </summary>
        KeyEvent CapitalizeEvent { get; set; }

        /// <summary>
        /// Gets or sets the "code snippets" action.
        /// </summary>
        KeyEvent CodeSnippetsEvent { get; set; }

        /// <summary>
        /// Gets or sets the "collapse all outlining" action.
        /// </summary>
        KeyEvent CollapseAllOutliningEvent { get; set; }

        /// <summary>
        /// Gets or sets the "collapse to definitions" action.
        /// </summary>
        KeyEvent CollapseToDefinitionsEvent { get; set; }

        /// <summary>
        /// Gets or sets the "comment selection" action.
        /// </summary>
        KeyEvent CommentSelectionEvent { get; set; }

        /// <summary>
        /// Gets or sets the "complete code actions" action.
        /// </summary>
        KeyEvent CompleteCodeActions { get; set; }

        /// <summary>
        /// Gets or sets the "complete word" action.
        /// </summary>
        KeyEvent CompleteWordEvent { get; set; }

        /// <summary>
        /// Gets or sets the "copy" action.
        /// </summary>
        KeyEvent CopyEvent { get; set; }

        /// <summary>
        /// Gets or sets the "cut" action.
        /// </summary>
        KeyEvent CutEvent { get; set; }

        /// <summary>
        /// Gets or sets the "delete left" action.
        /// </summary>
        KeyEvent DeleteLeftEvent { get; set; }

        /// <summary>
        /// Gets or sets the "delete right" action.
        /// </summary>
        KeyEvent DeleteRightEvent { get; set; }

        /// <summary>
        /// Gets or sets the "delete white space" action.
        /// </summary>
        KeyEvent DeleteWhiteSpaceEvent { get; set; }

        /// <summary>
        /// Gets or sets the "delete word left" action.
        /// </summary>
        KeyEvent DeleteWordLeftEvent { get; set; }

        /// <summary>
        /// Gets or sets the "delete word right" action.
        /// </summary>
        KeyEvent DeleteWordRightEvent { get; set; }

        /// <summary>
        /// Gets or sets the "duplicate line" action.
        /// </summary>
        KeyEvent DuplicateLineEvent { get; set; }

        /// <summary>
        /// Gets or sets the "expand all outlining" action.
        /// </summary>
        KeyEvent ExpandAllOutliningEvent { get; set; }

        /// <summary>
        /// Gets or sets the "find" action.
        /// </summary>
        KeyEvent FindEvent { get; set; }

        /// <summary>
        /// Gets or sets the "find next" action.
        /// </summary>
        KeyEvent FindNextEvent { get; set; }

        /// <summary>
        /// Gets or sets the "find next selected" action.
        /// </summary>
        KeyEvent FindNextSelectedEvent { get; set; }

        /// <summary>
        /// Gets or sets the "find previous" action.
        /// </summary>
        KeyEvent FindPreviousEvent { get; set; }

        /// <summary>
        /// Gets or sets the "find previous selected" action.
        /// </summary>
        KeyEvent FindPreviousSelectedEvent { get; set; }

        /// <summary>
        /// Gets or sets the "format document" action.
        /// </summary>
        KeyEvent FormatDocumentEvent { get; set; }

        /// <summary>
        /// Gets or sets the "format selection" action.
        /// </summary>
        KeyEvent FormatSelectionEvent { get; set; }

        /// <summary>
        /// Gets or sets the "go to line" action.
        /// </summary>
        KeyEvent GotolineEvent { get; set; }

        /// <summary>
        /// Gets or sets the "init incremental search" action.
        /// </summary>
        KeyEvent InitIncrementalSearchEvent { get; set; }

        /// <summary>
        /// Gets or sets the "init reverse incremental search" action.
        /// </summary>
        KeyEvent InitReverseIncrementalSearchEvent { get; set; }

        /// <summary>
        /// Gets or sets the "line cut" action.
        /// </summary>
        KeyEvent LineCutEvent { get; set; }

        /// <summary>
        /// Gets or sets the "line delete" action.
        /// </summary>
        KeyEvent LineDeleteEvent { get; set; }

        /// <summary>
        /// Gets or sets the "line transpose" action.
        /// </summary>
        KeyEvent LineTransposeEvent { get; set; }

        /// <summary>
        /// Gets or sets the "list members" action.
        /// </summary>
        KeyEvent ListMembersEvent { get; set; }

        /// <summary>
        /// Gets or sets the "lower case" action.
        /// </summary>
        KeyEvent LowerCaseEvent { get; set; }

        /// <summary>
        /// Gets or sets the "move bookmark" action (run with the bookmark number).
        /// </summary>
        KeyEventEx MoveBookMarkEvent { get; set; }

        /// <summary>
        /// Gets or sets the "move char left" action.
        /// </summary>
        KeyEvent MoveCharLeftEvent { get; set; }

        /// <summary>
        /// Gets or sets the "move char right" action.
        /// </summary>
        KeyEvent MoveCharRightEvent { get; set; }

        /// <summary>
        /// Gets or sets the "move file begin" action.
        /// </summary>
        KeyEvent MoveFileBeginEvent { get; set; }

        /// <summary>
        /// Gets or sets the "move file end" action.
        /// </summary>
        KeyEvent MoveFileEndEvent { get; set; }

        /// <summary>
        /// Gets or sets the "move line begin" action.
        /// </summary>
        KeyEvent MoveLineBeginEvent { get; set; }

        /// <summary>
        /// Gets or sets the "move line down" action.
        /// </summary>
        KeyEvent MoveLineDownEvent { get; set; }

        /// <summary>
        /// Gets or sets the "move line end" action.
        /// </summary>
        KeyEvent MoveLineEndEvent { get; set; }

        /// <summary>
        /// Gets or sets the "move line up" action.
        /// </summary>
        KeyEvent MoveLineUpEvent { get; set; }

        /// <summary>
        /// Gets or sets the "move page down" action.
        /// </summary>
        KeyEvent MovePageDownEvent { get; set; }

        /// <summary>
        /// Gets or sets the "move page up" action.
        /// </summary>
        KeyEvent MovePageUpEvent { get; set; }

        /// <summary>
        /// Gets or sets the "move screen bottom" action.
        /// </summary>
        KeyEvent MoveScreenBottomEvent { get; set; }

        /// <summary>
        /// Gets or sets the "move screen top" action.
        /// </summary>
        KeyEvent MoveScreenTopEvent { get; set; }

        /// <summary>
        /// Gets or sets the "move selection down" action.
        /// </summary>
        KeyEvent MoveSelectionDownEvent { get; set; }

        /// <summary>
        /// Gets or sets the "move selection up" action.
        /// </summary>
        KeyEvent MoveSelectionUpEvent { get; set; }

        /// <summary>
        /// Gets or sets the "move to brace" action.
        /// </summary>
        KeyEvent MoveToBraceEvent { get; set; }

        /// <summary>
        /// Gets or sets the "move to brace extend" action.
        /// </summary>
        KeyEvent MoveToBraceExtendEvent { get; set; }

        /// <summary>
        /// Gets or sets the "move word left" action.
        /// </summary>
        KeyEvent MoveWordLeftEvent { get; set; }

        /// <summary>
        /// Gets or sets the "move word right" action.
        /// </summary>
        KeyEvent MoveWordRightEvent { get; set; }

        /// <summary>
        /// Gets or sets the "new line above" action.
        /// </summary>
        KeyEvent NewLineAboveEvent { get; set; }

        /// <summary>
        /// Gets or sets the "new line below" action.
        /// </summary>
        KeyEvent NewLineBelowEvent { get; set; }

        /// <summary>
        /// Gets or sets the "new line" action.
        /// </summary>
        KeyEvent NewLineEvent { get; set; }

        /// <summary>
        /// Gets or sets the "next bookmark" action.
        /// </summary>
        KeyEvent NextBookMarkEvent { get; set; }

        /// <summary>
        /// Gets or sets the "parameter info" action.
        /// </summary>
        KeyEvent ParameterInfoEvent { get; set; }

        /// <summary>
        /// Gets or sets the "paste" action.
        /// </summary>
        KeyEvent PasteEvent { get; set; }

        /// <summary>
        /// Gets or sets the "play back macro" action.
        /// </summary>
        KeyEvent PlayBackMacro { get; set; }

        /// <summary>
        /// Gets or sets the "prev bookmark" action.
        /// </summary>
        KeyEvent PrevBookMarkEvent { get; set; }

        /// <summary>
        /// Gets or sets the "process escape" action.
        /// </summary>
        KeyEvent ProcessEscapeEvent { get; set; }

        /// <summary>
        /// Gets or sets the "process shift tab" action.
        /// </summary>
        KeyEvent ProcessShiftTabEvent { get; set; }

        /// <summary>
        /// Gets or sets the "process tab" action.
        /// </summary>
        KeyEvent ProcessTabEvent { get; set; }

        /// <summary>
        /// Gets or sets the "quick info" action.
        /// </summary>
        KeyEvent QuickInfoEvent { get; set; }

        /// <summary>
        /// Gets or sets the "redo" action.
        /// </summary>
        KeyEvent RedoEvent { get; set; }

        /// <summary>
        /// Gets or sets the "replace" action.
        /// </summary>
        KeyEvent ReplaceEvent { get; set; }

        /// <summary>
        /// Gets or sets the "scroll line down" action.
        /// </summary>
        KeyEvent ScrollLineDownEvent { get; set; }

        /// <summary>
        /// Gets or sets the "scroll line up" action.
        /// </summary>
        KeyEvent ScrollLineUpEvent { get; set; }

        /// <summary>
        /// Gets or sets the "select all" action.
        /// </summary>
        KeyEvent SelectAllEvent { get; set; }

        /// <summary>
        /// Gets or sets the "select char left" action (run with a <see cref="SelectionType"/>).
        /// </summary>
        KeyEventEx SelectCharLeftEvent { get; set; }

        /// <summary>
        /// Gets or sets the "select char right" action (run with a <see cref="SelectionType"/>).
        /// </summary>
        KeyEventEx SelectCharRightEvent { get; set; }

        /// <summary>
        /// Gets or sets the "select file begin" action (run with a <see cref="SelectionType"/>).
        /// </summary>
        KeyEventEx SelectFileBeginEvent { get; set; }

        /// <summary>
        /// Gets or sets the "select file end" action (run with a <see cref="SelectionType"/>).
        /// </summary>
        KeyEventEx SelectFileEndEvent { get; set; }

        /// <summary>
        /// Gets or sets the "select line begin" action (run with a <see cref="SelectionType"/>).
        /// </summary>
        KeyEventEx SelectLineBeginEvent { get; set; }

        /// <summary>
        /// Gets or sets the "select line down" action (run with a <see cref="SelectionType"/>).
        /// </summary>
        KeyEventEx SelectLineDownEvent { get; set; }

        /// <summary>
        /// Gets or sets the "select line end" action (run with a <see cref="SelectionType"/>).
        /// </summary>
        KeyEventEx SelectLineEndEvent { get; set; }

        /// <summary>
        /// Gets or sets the "select line up" action (run with a <see cref="SelectionType"/>).
        /// </summary>
        KeyEventEx SelectLineUpEvent { get; set; }

        /// <summary>
        /// Gets or sets the "select page down" action (run with a <see cref="SelectionType"/>).
        /// </summary>
        KeyEventEx SelectPageDownEvent { get; set; }

        /// <summary>
        /// Gets or sets the "select page up" action (run with a <see cref="SelectionType"/>).
        /// </summary>
        KeyEventEx SelectPageUpEvent { get; set; }

        /// <summary>
        /// Gets or sets the "select screen bottom" action (run with a <see cref="SelectionType"/>).
        /// </summary>
        KeyEventEx SelectScreenBottomEvent { get; set; }

        /// <summary>
        /// Gets or sets the "select screen top" action (run with a <see cref="SelectionType"/>).
        /// </summary>
        KeyEventEx SelectScreenTopEvent { get; set; }

        /// <summary>
        /// Gets or sets the "select word" action.
        /// </summary>
        KeyEvent SelectWordEvent { get; set; }

        /// <summary>
        /// Gets or sets the "select word left" action (run with a <see cref="SelectionType"/>).
        /// </summary>
        KeyEventEx SelectWordLeftEvent { get; set; }

        /// <summary>
        /// Gets or sets the "select word right" action (run with a <see cref="SelectionType"/>).
        /// </summary>
        KeyEventEx SelectWordRightEvent { get; set; }

        /// <summary>
        /// Gets or sets the "swap anchor" action.
        /// </summary>
        KeyEvent SwapAnchorEvent { get; set; }

        /// <summary>
        /// Gets or sets the "tabify" action.
        /// </summary>
        KeyEvent TabifyEvent { get; set; }

        /// <summary>
        /// Gets or sets the "toggle bookmark" action.
        /// </summary>
        KeyEvent ToggleBookMarkEvent { get; set; }

        /// <summary>
        /// Gets or sets the "toggle bookmark" action (run with the bookmark number).
        /// </summary>
        KeyEventEx ToggleBookMarkEventEx { get; set; }

        /// <summary>
        /// Gets or sets the "toggle comment" action.
        /// </summary>
        KeyEvent ToggleCommentEvent { get; set; }

        /// <summary>
        /// Gets or sets the "toggle hidden text" action.
        /// </summary>
        KeyEvent ToggleHiddenTextEvent { get; set; }

        /// <summary>
        /// Gets or sets the "toggle macro recording" action.
        /// </summary>
        KeyEvent ToggleMacroRecording { get; set; }

        /// <summary>
        /// Gets or sets the "toggle match case" action.
        /// </summary>
        KeyEvent ToggleMatchCaseEvent { get; set; }

        /// <summary>
        /// Gets or sets the "toggle outlining" action.
        /// </summary>
        KeyEvent ToggleOutliningEvent { get; set; }

        /// <summary>
        /// Gets or sets the "toggle outlining selection" action.
        /// </summary>
        KeyEvent ToggleOutliningSelectionEvent { get; set; }

        /// <summary>
        /// Gets or sets the "toggle overwrite" action.
        /// </summary>
        KeyEvent ToggleOverwriteEvent { get; set; }

        /// <summary>
        /// Gets or sets the "toggle regular expressions" action.
        /// </summary>
        KeyEvent ToggleRegularExpressionsEvent { get; set; }

        /// <summary>
        /// Gets or sets the "toggle search up" action.
        /// </summary>
        KeyEvent ToggleSearchUpEvent { get; set; }

        /// <summary>
        /// Gets or sets the "toggle whole word" action.
        /// </summary>
        KeyEvent ToggleWholeWordEvent { get; set; }

        /// <summary>
        /// Gets or sets the "untabify" action.
        /// </summary>
        KeyEvent UnTabifyEvent { get; set; }

        /// <summary>
        /// Gets or sets the "uncomment selection" action.
        /// </summary>
        KeyEvent UncommentSelectionEvent { get; set; }

        /// <summary>
        /// Gets or sets the "undo" action.
        /// </summary>
        KeyEvent UndoEvent { get; set; }

        /// <summary>
        /// Gets or sets the "upper case" action.
        /// </summary>
        KeyEvent UpperCaseEvent { get; set; }

        /// <summary>
        /// Gets or sets the "word transpose" action.
        /// </summary>
        KeyEvent WordTransposeEvent { get; set; }
    }
}
