using System;
using System.Collections.Generic;
using System.Drawing;

using Veldevik.Common;
using Veldevik.Syntax.CodeCompletion;

namespace Veldevik.Syntax
{
    /// <summary>
    /// An item of a completion list.
    /// </summary>
    public interface IListMember
    {
        string Name { get; set; }

        /// <summary>
        /// Gets or sets the text inserted when the item is accepted (the name when null).
        /// The caret marker <see cref="SyntaxConsts.DefaultCaretSymbol"/> in it places the caret.
        /// </summary>
        string InsertText { get; set; }

        int ImageIndex { get; set; }

        int MemberType { get; set; }

        string Description { get; set; }
    }

    /// <summary>
    /// A completion list.
    /// </summary>
    public interface IListMembers : ICodeCompletionProvider, IList<IListMember>
    {
        new int Count { get; }

        int SelIndex { get; set; }

        IListMember SelectedItem { get; }

        DisplayScaledAlphaImages Images { get; set; }

        bool ShowDescriptions { get; set; }

        bool ShowResults { get; set; }

        bool ShowQualifiers { get; set; }

        bool ShowParams { get; set; }

        bool UseHtmlFormatting { get; set; }

        /// <summary>
        /// Gets or sets the character that invoked the list.
        /// </summary>
        char InvokeChar { get; set; }

        IListMember CreateListMember();

        /// <summary>
        /// Creates a member and adds it.
        /// </summary>
        IListMember AddListMember();

        /// <summary>
        /// Sorts the members by name.
        /// </summary>
        void Sort();

        string GetColumnText(int index, int column);

        /// <summary>
        /// Raised when the popup showing the list closes.
        /// </summary>
        event EventHandler<ClosingEventArgs> ClosePopup;

        /// <summary>
        /// Raises <see cref="ClosePopup"/>.
        /// </summary>
        void OnClosePopup(ClosingEventArgs e);
    }
}

namespace Veldevik.Syntax.CodeCompletion
{
    /// <summary>
    /// Tells how a completion popup closes and lets handlers change what is inserted.
    /// </summary>
    public class ClosingEventArgs : EventArgs
    {
        public ClosingEventArgs(IListMembers provider, bool accepted, char keyChar)
        {
            Provider = provider;
            Accepted = accepted;
            KeyChar = keyChar;
            Text = provider?.SelectedItem?.Name;
            InsertText = provider?.SelectedItem?.InsertText;
        }

        public IListMembers Provider { get; }

        /// <summary>
        /// Gets a value indicating whether an item was accepted.
        /// </summary>
        public bool Accepted { get; set; }

        public char KeyChar { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the key that closed the popup is not typed.
        /// </summary>
        public bool SkipKeyChar { get; set; }

        public string Text { get; set; }

        public string InsertText { get; set; }

        public Point InsertPosition { get; set; }

        public bool NeedSmartFormat { get; set; }

        public bool UseTextAndInsertText { get; set; }
    }

    /// <summary>
    /// Kinds of members; the list's images follow this order.
    /// </summary>
    public enum MemberType
    {
        Method,
        Property,
        Field,
        Event,
        Class,
        Interface,
        Enum,
        Struct,
        Delegate,
        Namespace,
        Keyword,
        Method2,
        Class2,
        Delegate2,
        Interface2,
        Enum2,
        Struct2,
        Record2,
    }

    /// <summary>
    /// Attributes of a member that decide whether it is listed.
    /// </summary>
    [Flags]
    public enum MemberAttribute
    {
        None = 0,
        Static = 1,
        Private = 2,
        Protected = 4,
        Public = 8,
    }

    /// <summary>
    /// A parameter of a member.
    /// </summary>
    public interface IParameterMember
    {
        string Name { get; set; }

        string Text { get; set; }

        string Description { get; set; }
    }

    /// <summary>
    /// The parameters of a member.
    /// </summary>
    public class ParameterMembers : List<IParameterMember>
    {
        public IParameterMember AddParameterMember()
        {
            var result = new ParameterMember();
            Add(result);
            return result;
        }

        private class ParameterMember : IParameterMember
        {
            public string Name { get; set; }

            public string Text { get; set; }

            public string Description { get; set; }
        }
    }

    /// <summary>
    /// An item of a completion list.
    /// </summary>
    public class ListMember : IListMember
    {
        public ListMember()
        {
        }

        public ListMember(IListMembers owner)
        {
            Owner = owner;
        }

        public IListMembers Owner { get; set; }

        public string Name { get; set; }

        public string InsertText { get; set; }

        public int ImageIndex { get; set; } = -1;

        public int MemberType { get; set; }

        public virtual string Description { get; set; }

        /// <summary>
        /// Gets or sets the qualifier shown before the name, e.g. "public static".
        /// </summary>
        public string Qualifier { get; set; }

        /// <summary>
        /// Gets or sets the type of the member.
        /// </summary>
        public string DataType { get; set; }

        /// <summary>
        /// Gets or sets the text shown instead of the name.
        /// </summary>
        public string DisplayText { get; set; }

        public ParameterMembers Parameters { get; set; }

        /// <summary>
        /// Gets or sets the parameter the caret is in, or -1.
        /// </summary>
        public int CurrentParamIndex { get; set; } = -1;

        public CodeCompletionCategory Category { get; set; }

        /// <summary>
        /// Gets the parameter text, e.g. "(int a, string b)".
        /// </summary>
        public string ParamText => GetParamText(false);

        /// <summary>
        /// Gets the parameter text; with formatting, the current parameter is bold.
        /// </summary>
        public virtual string GetParamText(bool useFormatting)
        {
            if (Parameters == null || Parameters.Count == 0)
                return string.Empty;
            var texts = new string[Parameters.Count];
            for (int i = 0; i < texts.Length; i++)
            {
                texts[i] = Parameters[i].Text ?? Parameters[i].Name;
                if (useFormatting && i == CurrentParamIndex)
                    texts[i] = SyntaxConsts.DefaultBoldTag + texts[i] + SyntaxConsts.DefaultBoldEndTag;
            }

            return "(" + string.Join(", ", texts) + ")";
        }

        public override string ToString() => Name;
    }

    /// <summary>
    /// A completion list.
    /// </summary>
    public class ListMembers : List<IListMember>, IListMembers
    {
        public ListMembers()
        {
        }

        public event EventHandler<ClosingEventArgs> ClosePopup;

        public int SelIndex { get; set; } = -1;

        public IListMember SelectedItem => SelIndex >= 0 && SelIndex < Count ? base[SelIndex] : null;

        public DisplayScaledAlphaImages Images { get; set; }

        public bool ShowDescriptions { get; set; } = true;

        public bool ShowResults { get; set; } = true;

        public bool ShowQualifiers { get; set; } = true;

        public bool ShowParams { get; set; } = true;

        public bool UseHtmlFormatting { get; set; }

        public char InvokeChar { get; set; }

        /// <summary>
        /// Gets a value indicating whether the list is sorted before it is shown.
        /// </summary>
        public virtual bool NeedSort => true;

        /// <summary>
        /// Gets the member at the index.
        /// </summary>
        public new ListMember this[int index] => base[index] as ListMember;

        IListMember IList<IListMember>.this[int index]
        {
            get { return base[index]; }
            set { base[index] = value; }
        }

        public virtual IListMember CreateListMember() => new ListMember(this);

        public IListMember AddListMember()
        {
            var result = CreateListMember();
            Add(result);
            return result;
        }

        public new void Sort()
        {
            base.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Gets the text of a column: 0 qualifier, 1 data type, 2 name, 3 display text, 4 parameters, 5 description.
        /// </summary>
        public virtual string GetColumnText(int index, int column)
        {
            var member = this[index];
            switch (column)
            {
                case 0:
                    return member?.Qualifier;
                case 1:
                    return member?.DataType;
                case 2:
                    return base[index].Name;
                case 3:
                    return member?.DisplayText;
                case 4:
                    return member?.GetParamText(UseHtmlFormatting);
                case 5:
                    return base[index].Description;
                default:
                    return string.Empty;
            }
        }

        public void OnClosePopup(ClosingEventArgs e) => ClosePopup?.Invoke(this, e);
    }

    /// <summary>
    /// The parameter info of a call: one item per overload.
    /// </summary>
    public class ParameterInfo : ListMembers
    {
    }

    /// <summary>
    /// A completion list of XML elements, attributes and values.
    /// </summary>
    public class XmlListMembers : ListMembers
    {
        public override bool NeedSort => false;
    }

    /// <summary>
    /// A tooltip text for the symbol at the caret.
    /// </summary>
    public class QuickInfo : ICodeCompletionProvider
    {
        public QuickInfo(int imageIndex)
        {
            ImageIndex = imageIndex;
        }

        public int ImageIndex { get; }

        public DisplayScaledAlphaImages Images { get; set; }

        public string Text { get; set; }

        public int Count => string.IsNullOrEmpty(Text) ? 0 : 1;
    }

    /// <summary>
    /// A closing brace to insert after the caret.
    /// </summary>
    public class BraceInfo : ICodeCompletionProvider
    {
        public string Brace { get; set; }

        public int Count => string.IsNullOrEmpty(Brace) ? 0 : 1;
    }

    /// <summary>
    /// A comment template to insert.
    /// </summary>
    public class CommentInfo : ICodeCompletionProvider
    {
        public string Text { get; set; }

        public int Count => string.IsNullOrEmpty(Text) ? 0 : 1;
    }

    /// <summary>
    /// How the completion list chooses the item it focuses.
    /// </summary>
    public enum ItemFocusMode
    {
        Suggestion,
        Selection,
        LastDisplayed,
    }
}
