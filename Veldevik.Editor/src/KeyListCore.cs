using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Diagnostics;
using System.Windows.Forms;

namespace Veldevik.Editor
{
    /// <summary>
    /// Implements basic actions with <see cref="IKeyList"/> instances.
    /// </summary>
    public abstract class KeyListCore : IKeyList
    {
        // Keys list for all states.
        // This list must contain only actually used states (all greater states
        // are not defined in EditorConstants.EditorKeyStates).
        /// <summary>
        /// Defines all key list states.
        /// </summary>
        public enum KeyStates
        {
            /// <summary>
            /// The default state.
            /// </summary>
            Default,

            /// <summary>
            /// The bookmark state.
            /// </summary>
            BookMark,

            /// <summary>
            /// The search state.
            /// </summary>
            Search,

            /// <summary>
            /// The outline state.
            /// </summary>
            Outline,

            /// <summary>
            /// The select state.
            /// </summary>
            Select,

            /// <summary>
            /// The extended bookmark state.
            /// </summary>
            BookMarkEx,

            /// <summary>
            /// The extended select state.
            /// </summary>
            SelectEx
        }

        /// <summary>
        /// Gets or sets whether all <see cref="KeyList" /> and <see cref="KeyListOptimized" /> 
        /// instances use common state (default 0) or use their own state values.
        /// </summary>
        public static bool UseCommonState { get; set; } = true;

        private readonly ISyntaxEdit owner;
        private readonly EventHandlers handlers;

        /// <summary>
        /// Initializes a new instance of the <see cref="KeyListCore"/> class with the specified owner.
        /// </summary>
        /// <param name="owner">
        /// The instance of the <see cref="ISyntaxEdit"/>
        /// which owns this KeyList instance.
        /// </param>
        public KeyListCore(ISyntaxEdit owner)
        {
            this.owner = owner;
            handlers = new EventHandlers(owner);
        }

        /// <summary>
        /// Gets or sets the property which determines whether the optimized KeyList will used when at initialazation.
        /// </summary>
        public static bool UseOptimizedKeyList { get; set; } = false;

        /// <summary>
        /// Gets the all key states.
        /// </summary>
        public static IEnumerable<int> AllKeyStates
        {
            get
            {
                foreach (var state in Enum.GetValues(typeof(KeyStates)))
                    yield return (int)state;
            }
        }

        /// <summary>
        /// Gets the instance of the <see cref="ISyntaxEdit"/>
        /// which owns this KeyList instance.
        /// </summary>
        public ISyntaxEdit Owner
        {
            get { return owner; }
        }

        /// <summary>
        /// Gets the object containing event handlers for the KeyList methods.
        /// </summary>
        [Browsable(false)]
        public IEventHandlers Handlers
        {
            get
            {
                return handlers;
            }
        }

        /// <summary>
        /// Gets the <see cref="IKeyData"/> instances which are registered in this key list.
        /// </summary>
        public IKeyData[] EventData
        {
            get
            {
                return RegisteredKeys.ToArray();
            }
        }

        /// <summary>
        /// Gets the <see cref="IKeyData"/> instances which are registered in this key list.
        /// </summary>
        public abstract IEnumerable<IKeyData> RegisteredKeys { get; }

        /// <summary>
        /// Registers an event with its associated key combination and key state.
        /// </summary>
        /// <param name="keys">
        /// The key combination which represents a key of the
        /// <see cref="KeyEventArgs" /> parameter in the
        /// <see cref="SyntaxEdit.KeyDown" /> event.
        /// </param>
        /// <param name="action">
        /// The callback delegate for the key event.
        /// </param>
        /// <param name="actionEx">
        /// The callback delegate with parameter for the key event.
        /// </param>
        /// <param name="param">
        /// The parameter will be used in actionEx.
        /// </param>
        /// <param name="state">
        /// The key state in which this key event will be executed.
        /// </param>
        /// <param name="leaveState">
        /// The key state this key event will lead to.
        /// </param>
        public abstract void Add(Keys keys, KeyEvent action, KeyEventEx actionEx, object param, int state, int leaveState);

        /// <summary>
        /// Unregisters the key combination in the specified key state.
        /// </summary>
        /// <param name="keys">
        /// The key combination which represents a key of
        /// the <see cref="KeyEventArgs" /> parameter in
        /// the <see cref="SyntaxEdit.KeyDown" /> event.
        /// </param>
        /// <param name="state">
        /// The key state of the key combination.
        /// </param>
        public abstract void Remove(Keys keys, int state);

        /// <summary>
        /// Unregisters all key combinations in the specified key state.
        /// </summary>
        /// <param name="state">
        /// The key state to remove.
        /// </param>
        public abstract void RemoveState(int state);

        /// <summary>
        /// Unregisters all key combinations.
        /// </summary>
        public abstract void Clear();

        /// <summary>
        /// Gets the <see cref="IKeyData"/> registered for the specified key combination and key state.
        /// </summary>
        /// <param name="keys">
        /// The key combination which represents a key of the
        /// <see cref="KeyEventArgs" /> parameter in the
        /// <see cref="SyntaxEdit.KeyDown" /> event.
        /// </param>
        /// <param name="state">
        /// The key state of the key combination.
        /// </param>
        /// <returns>The registered <see cref="IKeyData"/> instance, or <c>null</c> if none exists.</returns>
        public abstract IKeyData GetKeyData(Keys keys, int state);

        /// <summary>
        /// Gets the common state which is used when UseCommon property is true.
        /// </summary>
        protected static int CommonState
        {
            get { return UseCommonState ? -1 : 0; }
        }

        /// <summary>
        /// Executes the event associated with the specified key combination and
        /// key state.
        /// </summary>
        /// <param name="keys">
        /// The key combination which represents a key of the
        /// <see cref="KeyEventArgs" /> parameter in the
        /// <see cref="SyntaxEdit.KeyDown" /> event.
        /// </param>
        /// <param name="state">
        /// Before this method is called state stores the old key state;
        /// after this method has been called state stores the new key
        /// state.
        /// </param>
        /// <returns><c>true</c> if the event associated with the
        /// specified key combination and key state has been executed;
        /// otherwise, <c>false</c>.
        /// </returns>
        public virtual bool ExecuteKey(Keys keys, ref int state)
        {
            var data = GetKeyData(keys, state);
            if (data != null)
            {
                if (Owner.MacroRecording)
                {
                    Owner.RecordKeyData(new MacroKeyData(data.Keys, data.Action, data.ActionEx, data.Param,
                        data.State, data.LeaveState));
                }

                if (data.Action != null)
                    data.Action();
                else if (data.ActionEx != null)
                    data.ActionEx(data.Param);

                state = data.LeaveState;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether a key event handler for the specified key combination
        /// and key state exists.
        /// </summary>
        /// <param name="keys">
        /// The key combination which represents a key of the
        /// <see cref="KeyEventArgs" /> parameter in the
        /// <see cref="SyntaxEdit.KeyDown" /> event.
        /// </param>
        /// <param name="state">
        /// Used as a parameter of <see cref="ExecuteKey" /> method.
        /// </param>
        /// <returns><c>true</c> if a key event handler for the specified key combination
        /// and key state exists; otherwise, <c>false</c>.
        /// </returns>
        public virtual bool FindKey(Keys keys, int state)
        {
            return GetKeyData(keys, state) != null;
        }

        /// <summary>
        /// Unregisters the key combination in the common key state.
        /// </summary>
        /// <param name="keys">
        /// The key combination which represents a key of
        /// the <see cref="KeyEventArgs" /> parameter in
        /// the <see cref="SyntaxEdit.KeyDown" /> event.
        /// </param>
        public void Remove(Keys keys)
        {
            Remove(keys, CommonState);
        }

        /// <summary>
        /// Registers an event with its associated key combination and key state.
        /// </summary>
        /// <param name="keys">
        /// The key combination which represents a key of the
        /// <see cref="KeyEventArgs" /> parameter in the
        /// <see cref="SyntaxEdit.KeyDown" /> event.
        /// </param>
        /// <param name="action">
        /// The callback delegate for the key event which this
        /// key event will be overwrite through.
        /// </param>
        /// <param name="param">
        /// The parameter will be used in action.
        /// </param>
        /// <param name="state">
        /// The key state in which this key event will be executed.
        /// </param>
        /// <param name="leaveState">
        /// The key state this key event will lead to.
        /// </param>
        public virtual void Add(Keys keys, KeyEventEx action, object param, int state, int leaveState)
        {
            Add(keys, null, action, param, state, leaveState);
        }

        /// <summary>
        /// Registers an event with its associated key combination and key state.
        /// </summary>
        /// <param name="keys">
        /// The key combination which represents a key of the
        /// <see cref="KeyEventArgs" /> parameter in the
        /// <see cref="SyntaxEdit.KeyDown" /> event.
        /// </param>
        /// <param name="action">
        /// The callback delegate for the key event which this
        /// key event will be overwrite through.
        /// </param>
        /// <param name="state">
        /// The key state in which this key event will be executed.
        /// </param>
        /// <param name="leaveState">
        /// The key state this key event will lead to.
        /// </param>
        public virtual void Add(Keys keys, KeyEvent action, int state, int leaveState)
        {
            Add(keys, action, null, null, state, leaveState);
        }

        /// <summary>
        /// Registers an event with its associated key combination in common key state.
        /// </summary>
        /// <param name="keys">
        /// The key combination which represents a key of the
        /// <see cref="KeyEventArgs" /> parameter in the
        /// <see cref="SyntaxEdit.KeyDown" /> event.
        /// </param>
        /// <param name="action">
        /// The callback delegate for the key event which this
        /// key event will be overwrite through.
        /// </param>
        /// <param name="param">
        /// The parameter will be used in action.
        /// </param>
        public virtual void Add(Keys keys, KeyEventEx action, object param)
        {
            Add(keys, null, action, param, CommonState, 0);
        }

        /// <summary>
        /// Registers an event with its associated key combination in common key state.
        /// </summary>
        /// <param name="keys">
        /// The key combination which represents a key of the
        /// <see cref="KeyEventArgs" /> parameter in the
        /// <see cref="SyntaxEdit.KeyDown" /> event.
        /// </param>
        /// <param name="action">
        /// The callback delegate for the key event which this
        /// key event will be overwrite through.
        /// </param>
        public virtual void Add(Keys keys, KeyEvent action)
        {
            Add(keys, action, null, null, CommonState, 0);
        }

        /// <summary>
        /// Registers an event with its associated key combination and key state.
        /// This method is equivalent for Add(keys, action, param, 0, 0)
        /// </summary>
        /// <param name="keys">
        /// The key combination which represents a key of the
        /// <see cref="KeyEventArgs" /> parameter in the
        /// <see cref="SyntaxEdit.KeyDown" /> event.
        /// </param>
        /// <param name="action">
        /// The callback delegate for the key event which this
        /// key event will be overwrite through.
        /// </param>
        /// <param name="param">
        /// The parameter will be used in action.
        /// </param>
        public virtual void AddNormal(Keys keys, KeyEventEx action, object param)
        {
            Add(keys, null, action, param, 0, 0);
        }

        /// <summary>
        /// Registers an event with its associated key combination and key state.
        /// This method is equivalent for Add(keys, action, null, 0, 0)
        /// </summary>
        /// <param name="keys">
        /// The key combination which represents a key of the
        /// <see cref="KeyEventArgs" /> parameter in the
        /// <see cref="SyntaxEdit.KeyDown" /> event.
        /// </param>
        /// <param name="action">
        /// The callback delegate for the key event which this
        /// key event will be overwrite through.
        /// </param>
        public virtual void AddNormal(Keys keys, KeyEvent action)
        {
            Add(keys, action, null, null, 0, 0);
        }

        /// <summary>
        /// Initializes the all <see cref="KeyEventArgs"/> instances.
        /// </summary>
        public virtual void InitKeysAll()
        {
            InitKeysStd();

            InitKeysWord();

            InitKeysCodeCompletion();

            InitKeysMovement();

            InitKeysSelection();

            InitKeysOutlining();

            InitKeysBookMarks();

            InitKeysSearch();

            InitKeysClipboard();

            InitKeysMacros();

            InitKeysEscape();
        }

        /// <summary>
        /// Initializes the <see cref="KeyEventArgs"/> instances for code completion.
        /// </summary>
        public virtual void InitKeysCodeCompletion()
        {
            // Word auto completion
            Add(Keys.Right | Keys.Alt,
                handlers.CompleteWordEvent);
            Add(Keys.Space | Keys.Control,
                handlers.CompleteWordEvent);

            // Member / parameter auto completion
            Add(Keys.Space | Keys.Shift | Keys.Control,
                handlers.ParameterInfoEvent);

            // Other suggested actions
            Add(Keys.Return | Keys.Alt,
                handlers.CompleteCodeActions);

            // Member auto completion
            Add(Keys.J | Keys.Control,
                handlers.ListMembersEvent);

            // Other
            Add(Keys.L | Keys.Control, handlers.ListMembersEvent, 1, 0);
            Add(Keys.L, handlers.ListMembersEvent, 1, 0);
            Add(Keys.I | Keys.Control, handlers.QuickInfoEvent, 1, 0);
            Add(Keys.I, handlers.QuickInfoEvent, 1, 0);
            Add(Keys.X | Keys.Control, handlers.CodeSnippetsEvent, 1, 0);
            Add(Keys.X, handlers.CodeSnippetsEvent, 1, 0);

            Add(Keys.OemPeriod | Keys.Control,
                handlers.CompleteCodeActions);
        }

        /// <summary>
        /// Initializes the <see cref="KeyEventArgs"/> instances for escape key.
        /// </summary>
        public virtual void InitKeysEscape()
        {
            if (UseCommonState)
                return;

            foreach (var state in AllKeyStates)
            {
                Add(Keys.Escape, handlers.ProcessEscapeEvent, state, 0);
            }
        }

        /// <summary>
        /// Initializes the standard <see cref="KeyEventArgs"/> instances.
        /// </summary>
        public virtual void InitKeysStd()
        {
            // Deleting Characters and Breaking Lines
            Add(Keys.Delete, handlers.DeleteRightEvent);
            Add(Keys.Back, handlers.DeleteLeftEvent);
            Add(Keys.Back | Keys.Shift, handlers.DeleteLeftEvent);
            Add(Keys.Back | Keys.Control, handlers.DeleteWordLeftEvent);
            Add(Keys.Delete | Keys.Control,
                handlers.DeleteWordRightEvent);
            Add(Keys.Return, handlers.NewLineEvent);
            Add(Keys.Return | Keys.Control, handlers.NewLineAboveEvent);
            Add(Keys.Return | Keys.Shift | Keys.Control,
                handlers.NewLineBelowEvent);
            Add(Keys.Return | Keys.Shift, handlers.NewLineEvent);

            // Escape Operations
            Add(Keys.Escape, handlers.ProcessEscapeEvent);

            // Tab and Backtab
            Add(Keys.Tab, handlers.ProcessTabEvent);
            Add(Keys.Tab | Keys.Shift, handlers.ProcessShiftTabEvent);

            // Undo and Redo
            Add(Keys.Back | Keys.Alt, handlers.UndoEvent);
            Add(Keys.Back | Keys.Shift | Keys.Alt, handlers.RedoEvent);
            Add(Keys.Z | Keys.Control, handlers.UndoEvent);
            Add(Keys.Z | Keys.Shift | Keys.Control, handlers.RedoEvent);
            Add(Keys.Y | Keys.Control, handlers.RedoEvent);

            // Toggle Overwrite Mode
            Add(Keys.Insert, handlers.ToggleOverwriteEvent);
        }

        /// <summary>
        /// Initializes the <see cref="KeyEventArgs"/> instances for words operations.
        /// </summary>
        public virtual void InitKeysWord()
        {
            // Selection
            // Transposing Words and Lines
            Add(Keys.T | Keys.Shift | Keys.Control, handlers.WordTransposeEvent);
            Add(Keys.T | Keys.Shift | Keys.Alt, handlers.LineTransposeEvent);
        }

        /// <summary>
        /// Initializes the <see cref="KeyEventArgs"/> instances for book marking.
        /// </summary>
        public virtual void InitKeysBookMarks()
        {
            // Bookmark entrance
            Add(Keys.K | Keys.Control, null, 0, 1);
            Add(Keys.K | Keys.Control, handlers.ToggleBookMarkEvent, 1, 0);
            Add(Keys.N | Keys.Control, handlers.NextBookMarkEvent, 1, 0);
            Add(Keys.P | Keys.Control, handlers.PrevBookMarkEvent, 1, 0);

            // Bookmark operations without entrance
            Add(Keys.K, handlers.ToggleBookMarkEvent, 1, 0);

            Add(Keys.D0 | Keys.Control, handlers.ToggleBookMarkEventEx, 0, 1, 0);
            Add(Keys.D1 | Keys.Control,
                handlers.ToggleBookMarkEventEx, 1, 1, 0);
            Add(Keys.D2 | Keys.Control,
                handlers.ToggleBookMarkEventEx, 2, 1, 0);
            Add(Keys.D3 | Keys.Control,
                handlers.ToggleBookMarkEventEx, 3, 1, 0);
            Add(Keys.D4 | Keys.Control,
                handlers.ToggleBookMarkEventEx, 4, 1, 0);
            Add(Keys.D5 | Keys.Control,
                handlers.ToggleBookMarkEventEx, 5, 1, 0);
            Add(Keys.D6 | Keys.Control,
                handlers.ToggleBookMarkEventEx, 6, 1, 0);
            Add(Keys.D7 | Keys.Control,
                handlers.ToggleBookMarkEventEx, 7, 1, 0);
            Add(Keys.D8 | Keys.Control,
                handlers.ToggleBookMarkEventEx, 8, 1, 0);
            Add(Keys.D9 | Keys.Control,
                handlers.ToggleBookMarkEventEx, 9, 1, 0);
            Add(Keys.D0, handlers.ToggleBookMarkEventEx, 0, 1, 0);
            Add(Keys.D1, handlers.ToggleBookMarkEventEx, 1, 1, 0);
            Add(Keys.D2, handlers.ToggleBookMarkEventEx, 2, 1, 0);
            Add(Keys.D3, handlers.ToggleBookMarkEventEx, 3, 1, 0);
            Add(Keys.D4, handlers.ToggleBookMarkEventEx, 4, 1, 0);
            Add(Keys.D5, handlers.ToggleBookMarkEventEx, 5, 1, 0);
            Add(Keys.D6, handlers.ToggleBookMarkEventEx, 6, 1, 0);
            Add(Keys.D7, handlers.ToggleBookMarkEventEx, 7, 1, 0);
            Add(Keys.D8, handlers.ToggleBookMarkEventEx, 8, 1, 0);
            Add(Keys.D9, handlers.ToggleBookMarkEventEx, 9, 1, 0);

            Add(Keys.D0 | Keys.Control, handlers.MoveBookMarkEvent, 0);
            Add(Keys.D1 | Keys.Control,
                handlers.MoveBookMarkEvent, 1);
            Add(Keys.D2 | Keys.Control,
                handlers.MoveBookMarkEvent, 2);
            Add(Keys.D3 | Keys.Control,
                handlers.MoveBookMarkEvent, 3);
            Add(Keys.D4 | Keys.Control,
                handlers.MoveBookMarkEvent, 4);
            Add(Keys.D5 | Keys.Control,
                handlers.MoveBookMarkEvent, 5);
            Add(Keys.D6 | Keys.Control,
                handlers.MoveBookMarkEvent, 6);
            Add(Keys.D7 | Keys.Control,
                handlers.MoveBookMarkEvent, 7);
            Add(Keys.D8 | Keys.Control,
                handlers.MoveBookMarkEvent, 8);
            Add(Keys.D9 | Keys.Control,
                handlers.MoveBookMarkEvent, 9);
        }

        /// <summary>
        /// Initializes the <see cref="KeyEventArgs"/> instances for movements.
        /// </summary>
        public virtual void InitKeysMovement()
        {
            // Moving Point by Characters, Words and Lines
            Add(Keys.Up, handlers.MoveLineUpEvent);
            Add(Keys.Down, handlers.MoveLineDownEvent);
            Add(Keys.Left, handlers.MoveCharLeftEvent);
            Add(Keys.Right, handlers.MoveCharRightEvent);

            // Moving Point by Page and File
            Add(Keys.Prior, handlers.MovePageUpEvent);
            Add(Keys.Next, handlers.MovePageDownEvent);
            Add(Keys.Prior | Keys.Control, handlers.MoveScreenTopEvent);
            Add(Keys.Next | Keys.Control, handlers.MoveScreenBottomEvent);
            Add(Keys.Home | Keys.Control, handlers.MoveFileBeginEvent);
            Add(Keys.End | Keys.Control, handlers.MoveFileEndEvent);

            // Moving Point by Line and Word
            Add(Keys.Home, handlers.MoveLineBeginEvent);
            Add(Keys.End, handlers.MoveLineEndEvent);
            Add(Keys.Left | Keys.Control, handlers.MoveWordLeftEvent);
            Add(Keys.Right | Keys.Control,
                handlers.MoveWordRightEvent);

            // Side-scroll view
            Add(Keys.Up | Keys.Control, handlers.ScrollLineUpEvent);
            Add(Keys.Down | Keys.Control, handlers.ScrollLineDownEvent);

            // Match brace
            Add(Keys.OemCloseBrackets | Keys.Control, handlers.MoveToBraceEvent);
            Add(Keys.OemCloseBrackets | Keys.Shift | Keys.Control,
                handlers.MoveToBraceExtendEvent);
        }

        /// <summary>
        /// Initializes the <see cref="KeyEventArgs"/> instances for outlining.
        /// </summary>
        public virtual void InitKeysOutlining()
        {
            // Outlining Entrance
            Add(Keys.M | Keys.Control, null, 0, 3);
            Add(Keys.A | Keys.Control, handlers.CollapseAllOutliningEvent, 3, 0);
            Add(Keys.L | Keys.Control, handlers.ToggleOutliningEvent, 3, 0);
            Add(Keys.M | Keys.Control, handlers.ToggleOutliningSelectionEvent, 3, 0);
            Add(Keys.O | Keys.Control, handlers.CollapseToDefinitionsEvent, 3, 0);
            Add(Keys.X | Keys.Control, handlers.ExpandAllOutliningEvent, 3, 0);
        }

        /// <summary>
        /// Initializes the <see cref="KeyEventArgs"/> instances for selections.
        /// </summary>
        public virtual void InitKeysSelection()
        {
            // Selection entrance
            Add(Keys.E | Keys.Control, null, 0, 6);

            // Moving Selection by Lines
            Add(Keys.Up | Keys.Alt, handlers.MoveSelectionUpEvent);
            Add(Keys.Down | Keys.Alt, handlers.MoveSelectionDownEvent);

            // Selecting by Lines
            Add(Keys.Up | Keys.Shift,
                handlers.SelectLineUpEvent, SelectionType.Stream);
            Add(Keys.Down | Keys.Shift,
                handlers.SelectLineDownEvent, SelectionType.Stream);

            // Selecting by Chars, Pages and File
            Add(Keys.Left | Keys.Shift,
                handlers.SelectCharLeftEvent, SelectionType.Stream);
            Add(Keys.Right | Keys.Shift,
                handlers.SelectCharRightEvent, SelectionType.Stream);
            Add(Keys.Prior | Keys.Shift,
                handlers.SelectPageUpEvent, SelectionType.Stream);
            Add(Keys.Next | Keys.Shift,
                handlers.SelectPageDownEvent, SelectionType.Stream);
            Add(Keys.Prior | Keys.Shift | Keys.Control,
                handlers.SelectScreenTopEvent, SelectionType.Stream);
            Add(Keys.Next | Keys.Shift | Keys.Control,
                handlers.SelectScreenBottomEvent, SelectionType.Stream);
            Add(Keys.Home | Keys.Shift | Keys.Control,
                handlers.SelectFileBeginEvent, SelectionType.Stream);
            Add(Keys.End | Keys.Shift | Keys.Control,
                handlers.SelectFileEndEvent, SelectionType.Stream);

            // Selecting by Lines and Words
            Add(Keys.Home | Keys.Shift,
                handlers.SelectLineBeginEvent, SelectionType.Stream);
            Add(Keys.End | Keys.Shift,
                handlers.SelectLineEndEvent, SelectionType.Stream);
            Add(Keys.Left | Keys.Shift | Keys.Control,
                handlers.SelectWordLeftEvent, SelectionType.Stream);
            Add(Keys.Right | Keys.Shift | Keys.Control,
                handlers.SelectWordRightEvent, SelectionType.Stream);

            // Selecting a Word and paragraph of text
            Add(Keys.W | Keys.Control, handlers.SelectWordEvent);

            // Selecting all the text in a document
            Add(Keys.A | Keys.Control, handlers.SelectAllEvent);

            // Duplicating Lines
            Add(Keys.D | Keys.Control, handlers.DuplicateLineEvent);

            // Converting Between Tabs and Spaces
            Add(Keys.Q | Keys.Control, handlers.TabifyEvent);
            Add(Keys.Q | Keys.Shift | Keys.Control, handlers.UnTabifyEvent);

            // Changing Case of All Selected Text
            Add(Keys.U | Keys.Control, handlers.LowerCaseEvent);
            Add(Keys.U | Keys.Shift | Keys.Control, handlers.UpperCaseEvent);
            Add(Keys.C | Keys.Shift | Keys.Control, handlers.CapitalizeEvent);

            // Deleting a Blank Line or All Surrounding White Space
            Add(Keys.OemPipe | Keys.Control, handlers.DeleteWhiteSpaceEvent, 1, 0);

            // Commenting and Uncommenting All Selected Text
            Add(Keys.C | Keys.Control, handlers.CommentSelectionEvent, 1, 0);

            Add(Keys.U | Keys.Control, handlers.UncommentSelectionEvent, 1, 0);
            Add(Keys.C, handlers.CommentSelectionEvent, 6, 0);
            Add(Keys.C, handlers.CommentSelectionEvent, 6, 0);
            Add(Keys.C | Keys.Control, handlers.CommentSelectionEvent, 6, 0);
            Add(Keys.U, handlers.UncommentSelectionEvent, 6, 0);
            Add(Keys.U | Keys.Control, handlers.UncommentSelectionEvent, 6, 0);

            // Toggling Comment
            Add(Keys.OemQuestion | Keys.Control,
                handlers.ToggleCommentEvent, 0, 0);

            // Selecting blocks of text

            // Selecting by Lines
            Add(Keys.Up | Keys.Shift | Keys.Alt,
                handlers.SelectLineUpEvent, SelectionType.Block);
            Add(Keys.Down | Keys.Shift | Keys.Alt,
                handlers.SelectLineDownEvent, SelectionType.Block);

            // Selecting by Chars, Pages and File
            Add(Keys.Left | Keys.Shift | Keys.Alt,
                handlers.SelectCharLeftEvent, SelectionType.Block);
            Add(Keys.Right | Keys.Shift | Keys.Alt,
                handlers.SelectCharRightEvent, SelectionType.Block);
            Add(Keys.Prior | Keys.Shift | Keys.Alt,
                handlers.SelectPageUpEvent, SelectionType.Block);
            Add(Keys.Next | Keys.Shift | Keys.Alt,
                handlers.SelectPageDownEvent, SelectionType.Block);
            Add(Keys.Home | Keys.Shift | Keys.Control | Keys.Alt,
                handlers.SelectFileBeginEvent, SelectionType.Block);
            Add(Keys.End | Keys.Shift | Keys.Control | Keys.Alt,
                handlers.SelectFileEndEvent, SelectionType.Block);

            // Selecting by Lines and Words
            Add(Keys.Home | Keys.Shift | Keys.Alt,
                handlers.SelectLineBeginEvent, SelectionType.Block);
            Add(Keys.End | Keys.Shift | Keys.Alt,
                handlers.SelectLineEndEvent, SelectionType.Block);
            Add(Keys.Left | Keys.Shift | Keys.Control | Keys.Alt,
                handlers.SelectWordLeftEvent, SelectionType.Block);
            Add(Keys.Right | Keys.Shift | Keys.Control | Keys.Alt,
                handlers.SelectWordRightEvent, SelectionType.Block);

            // Selecting a Word and paragraph of text
            Add(Keys.Prior | Keys.Shift | Keys.Control | Keys.Alt,
                handlers.SelectScreenTopEvent, SelectionType.Block);
            Add(Keys.Next | Keys.Shift | Keys.Control | Keys.Alt,
                handlers.SelectScreenBottomEvent, SelectionType.Block);

            // Rectangular Selection-related
            Add(Keys.R | Keys.Control, null, 0, 4);
            Add(Keys.P | Keys.Control, handlers.SwapAnchorEvent, 4, 0);

            // Formatting Selected Text
            Add(Keys.F | Keys.Control, handlers.FormatSelectionEvent, 1, 0);

            // Formatting Document
            Add(Keys.D | Keys.Control, handlers.FormatDocumentEvent, 1, 0);
        }

        /// <summary>
        /// Initializes the <see cref="KeyEventArgs"/> instances for searching.
        /// </summary>
        public virtual void InitKeysSearch()
        {
            // Finding
            Add(Keys.F | Keys.Control, handlers.FindEvent);
            Add(Keys.F3, handlers.FindNextEvent);
            Add(Keys.F3 | Keys.Control, handlers.FindNextSelectedEvent);
            Add(Keys.F3 | Keys.Shift, handlers.FindPreviousEvent);
            Add(Keys.F3 | Keys.Shift | Keys.Control, handlers.FindPreviousSelectedEvent);
            // Finding and Replacing
            Add(Keys.H | Keys.Control, handlers.ReplaceEvent);
            // Go to Line 
            Add(Keys.G | Keys.Control, handlers.GotolineEvent);
            // Incremental Searching
            Add(Keys.I | Keys.Control, handlers.InitIncrementalSearchEvent);
            Add(Keys.I | Keys.Shift | Keys.Control, handlers.InitReverseIncrementalSearchEvent);
            // Embedded Searching
            Add(Keys.F3 | Keys.Alt, null, 0, 2);
            Add(Keys.H, handlers.ToggleHiddenTextEvent, 2, 0);
            Add(Keys.C, handlers.ToggleMatchCaseEvent, 2, 0);
            Add(Keys.R, handlers.ToggleRegularExpressionsEvent, 2, 0);
            Add(Keys.B, handlers.ToggleSearchUpEvent, 2, 0);
            Add(Keys.W, handlers.ToggleWholeWordEvent, 2, 0);
        }

        /// <summary>
        /// Initializes the <see cref="KeyEventArgs"/> instances for clipboard operations.
        /// </summary>
        public virtual void InitKeysClipboard()
        {
            Add(Keys.C | Keys.Control, handlers.CopyEvent);
            Add(Keys.Insert | Keys.Control, handlers.CopyEvent);
            Add(Keys.X | Keys.Control, handlers.CutEvent);
            Add(Keys.Delete | Keys.Shift, handlers.CutEvent);
            Add(Keys.V | Keys.Control, handlers.PasteEvent);
            Add(Keys.Insert | Keys.Shift, handlers.PasteEvent);
            Add(Keys.L | Keys.Control, handlers.LineCutEvent);
            Add(Keys.L | Keys.Shift | Keys.Control, handlers.LineDeleteEvent);
        }

        /// <summary>
        /// Initializes the <see cref="KeyEventArgs"/> instances for macros.
        /// </summary>
        public virtual void InitKeysMacros()
        {
            // Macros
            Add(Keys.R | Keys.Shift | Keys.Control, handlers.ToggleMacroRecording);
            Add(Keys.P | Keys.Shift | Keys.Control, handlers.PlayBackMacro);
        }

        // This function was used for optimization purposes.
        [Conditional("DEBUG")]
        static void TestImplementationSpeed()
        {
            var syntaxEdit = new SyntaxEdit();

            var keyList1 = new KeyList(syntaxEdit);
            var keyList2 = new KeyListOptimized(syntaxEdit);

            var timeNorm = CalculateTime(keyList1);
            var timeOpt = CalculateTime(keyList2);

            Debug.WriteLine($"KeyList: {keyList1.GetType().Name}, time: {timeNorm}");
            Debug.WriteLine($"KeyListOptimized: {keyList2.GetType().Name}, time: {timeOpt}");
            Debug.WriteLine($"Speed up: {(double)timeNorm / timeOpt}");
        }

        [Conditional("DEBUG")]
        static void Log()
        {
            Debug.WriteLine($"Max KeyCode: {EditUtilities.GetMaxKeyCode()}");
        }

        static internal long CalculateTime(IKeyList keyList)
        {
            return Veldevik.Common.Utilities.RepeatActionAndGetTotalRunTime(100_000, () =>
            {
                foreach (var keyCode in EditUtilities.GetAllKeyCodes())
                    keyList.GetKeyData(keyCode, 0);
            });
        }
    }
}
