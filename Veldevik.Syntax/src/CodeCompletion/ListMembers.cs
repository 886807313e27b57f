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
        /// <summary>
        /// Gets or sets the name of the item.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets the text inserted when the item is accepted (the name when null).
        /// The caret marker <see cref="SyntaxConsts.DefaultCaretSymbol"/> in it places the caret.
        /// </summary>
        string InsertText { get; set; }

        /// <summary>
        /// Gets or sets the index of the image shown beside the item, or -1.
        /// </summary>
        int ImageIndex { get; set; }

        /// <summary>
        /// Gets or sets the kind of the item, e.g. method or class.
        /// </summary>
        int MemberType { get; set; }

        /// <summary>
        /// Gets or sets the description of the item.
        /// </summary>
        string Description { get; set; }
    }

    /// <summary>
    /// A completion list.
    /// </summary>
    public interface IListMembers : ICodeCompletionProvider, IList<IListMember>
    {
        /// <summary>
        /// Gets the number of items.
        /// </summary>
        new int Count { get; }

        /// <summary>
        /// Gets or sets the index of the selected item, or -1.
        /// </summary>
        int SelIndex { get; set; }

        /// <summary>
        /// Gets the selected item, or null.
        /// </summary>
        IListMember SelectedItem { get; }

        /// <summary>
        /// Gets or sets the images shown beside the items.
        /// </summary>
        DisplayScaledAlphaImages Images { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether descriptions are shown.
        /// </summary>
        bool ShowDescriptions { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether result types are shown.
        /// </summary>
        bool ShowResults { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether qualifiers are shown.
        /// </summary>
        bool ShowQualifiers { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether parameters are shown.
        /// </summary>
        bool ShowParams { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether column texts use HTML formatting.
        /// </summary>
        bool UseHtmlFormatting { get; set; }

        /// <summary>
        /// Gets or sets the character that invoked the list.
        /// </summary>
        char InvokeChar { get; set; }

        /// <summary>
        /// Creates a member without adding it.
        /// </summary>
        IListMember CreateListMember();

        /// <summary>
        /// Creates a member and adds it.
        /// </summary>
        IListMember AddListMember();

        /// <summary>
        /// Sorts the members by name.
        /// </summary>
        void Sort();

        /// <summary>
        /// Gets the text of a column of an item.
        /// </summary>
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
        /// <summary>
        /// Initializes a new instance of the <see cref="ClosingEventArgs"/> class.
        /// </summary>
        public ClosingEventArgs(IListMembers provider, bool accepted, char keyChar)
        {
            Provider = provider;
            Accepted = accepted;
            KeyChar = keyChar;
            Text = provider?.SelectedItem?.Name;
            InsertText = provider?.SelectedItem?.InsertText;
        }

        /// <summary>
        /// Gets the list whose popup closes.
        /// </summary>
        public IListMembers Provider { get; }

        /// <summary>
        /// Gets a value indicating whether an item was accepted.
        /// </summary>
        public bool Accepted { get; set; }

        /// <summary>
        /// Gets or sets the key that closed the popup.
        /// </summary>
        public char KeyChar { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the key that closed the popup is not typed.
        /// </summary>
        public bool SkipKeyChar { get; set; }

        /// <summary>
        /// Gets or sets the text that replaces the typed word (the selected name).
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets the text inserted for the selected item.
        /// </summary>
        public string InsertText { get; set; }

        /// <summary>
        /// Gets or sets where <see cref="InsertText"/> goes when <see cref="UseTextAndInsertText"/> is set.
        /// </summary>
        public Point InsertPosition { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the inserted text is formatted.
        /// </summary>
        public bool NeedSmartFormat { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether both Text and InsertText are inserted.
        /// </summary>
        public bool UseTextAndInsertText { get; set; }
    }

    /// <summary>
    /// Kinds of members; the list's images follow this order.
    /// </summary>
    public enum MemberType
    {
        /// <summary>
        /// A method.
        /// </summary>
        Method,
        /// <summary>
        /// A property.
        /// </summary>
        Property,
        /// <summary>
        /// A field.
        /// </summary>
        Field,
        /// <summary>
        /// An event.
        /// </summary>
        Event,
        /// <summary>
        /// A class.
        /// </summary>
        Class,
        /// <summary>
        /// An interface.
        /// </summary>
        Interface,
        /// <summary>
        /// An enum.
        /// </summary>
        Enum,
        /// <summary>
        /// A structure.
        /// </summary>
        Struct,
        /// <summary>
        /// A delegate.
        /// </summary>
        Delegate,
        /// <summary>
        /// A namespace.
        /// </summary>
        Namespace,
        /// <summary>
        /// A keyword.
        /// </summary>
        Keyword,
        /// <summary>
        /// A method; its name is coloured like that of <see cref="Method"/>.
        /// </summary>
        Method2,
        /// <summary>
        /// A class whose name is coloured as a type.
        /// </summary>
        Class2,
        /// <summary>
        /// A delegate whose name is coloured as a type.
        /// </summary>
        Delegate2,
        /// <summary>
        /// An interface whose name is coloured as a type.
        /// </summary>
        Interface2,
        /// <summary>
        /// An enum whose name is coloured as a type.
        /// </summary>
        Enum2,
        /// <summary>
        /// A structure whose name is coloured as a type.
        /// </summary>
        Struct2,
        /// <summary>
        /// A record whose name is coloured as a type.
        /// </summary>
        Record2,
    }

    /// <summary>
    /// Attributes of a member that decide whether it is listed.
    /// </summary>
    [Flags]
    public enum MemberAttribute
    {
        /// <summary>
        /// No attributes.
        /// </summary>
        None = 0,
        /// <summary>
        /// A static member.
        /// </summary>
        Static = 1,
        /// <summary>
        /// A private member.
        /// </summary>
        Private = 2,
        /// <summary>
        /// A protected member.
        /// </summary>
        Protected = 4,
        /// <summary>
        /// A public member.
        /// </summary>
        Public = 8,
    }

    /// <summary>
    /// A parameter of a member.
    /// </summary>
    public interface IParameterMember
    {
        /// <summary>
        /// Gets or sets the name of the parameter.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets the text shown for the parameter, e.g. "int a".
        /// </summary>
        string Text { get; set; }

        /// <summary>
        /// Gets or sets the description of the parameter.
        /// </summary>
        string Description { get; set; }
    }

    /// <summary>
    /// The parameters of a member.
    /// </summary>
    public class ParameterMembers : List<IParameterMember>
    {
        /// <summary>
        /// Creates a parameter and adds it.
        /// </summary>
        public IParameterMember AddParameterMember()
        {
            var result = new ParameterMember();
            Add(result);
            return result;
        }

        private class ParameterMember : IParameterMember
        {
            /// <inheritdoc/>
            public string Name { get; set; }

            /// <inheritdoc/>
            public string Text { get; set; }

            /// <inheritdoc/>
            public string Description { get; set; }
        }
    }

    /// <summary>
    /// An item of a completion list.
    /// </summary>
    public class ListMember : IListMember
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ListMember"/> class.
        /// </summary>
        public ListMember()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ListMember"/> class for a list.
        /// </summary>
        public ListMember(IListMembers owner)
        {
            Owner = owner;
        }

        /// <summary>
        /// Gets or sets the list the member belongs to.
        /// </summary>
        public IListMembers Owner { get; set; }

        /// <inheritdoc/>
        public string Name { get; set; }

        /// <inheritdoc/>
        public string InsertText { get; set; }

        /// <inheritdoc/>
        public int ImageIndex { get; set; } = -1;

        /// <inheritdoc/>
        public int MemberType { get; set; }

        /// <inheritdoc/>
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

        /// <summary>
        /// Gets or sets the parameters of the member.
        /// </summary>
        public ParameterMembers Parameters { get; set; }

        /// <summary>
        /// Gets or sets the parameter the caret is in, or -1.
        /// </summary>
        public int CurrentParamIndex { get; set; } = -1;

        /// <summary>
        /// Gets or sets the completion category of the member.
        /// </summary>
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

        /// <summary>
        /// Returns the name of the member.
        /// </summary>
        public override string ToString() => Name;
    }

    /// <summary>
    /// A completion list.
    /// </summary>
    public class ListMembers : List<IListMember>, IListMembers
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ListMembers"/> class.
        /// </summary>
        public ListMembers()
        {
        }

        /// <inheritdoc/>
        public event EventHandler<ClosingEventArgs> ClosePopup;

        /// <inheritdoc/>
        public int SelIndex { get; set; } = -1;

        /// <inheritdoc/>
        public IListMember SelectedItem => SelIndex >= 0 && SelIndex < Count ? base[SelIndex] : null;

        /// <inheritdoc/>
        public DisplayScaledAlphaImages Images { get; set; }

        /// <inheritdoc/>
        public bool ShowDescriptions { get; set; } = true;

        /// <inheritdoc/>
        public bool ShowResults { get; set; } = true;

        /// <inheritdoc/>
        public bool ShowQualifiers { get; set; } = true;

        /// <inheritdoc/>
        public bool ShowParams { get; set; } = true;

        /// <inheritdoc/>
        public bool UseHtmlFormatting { get; set; }

        /// <inheritdoc/>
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

        /// <inheritdoc/>
        public virtual IListMember CreateListMember() => new ListMember(this);

        /// <inheritdoc/>
        public IListMember AddListMember()
        {
            var result = CreateListMember();
            Add(result);
            return result;
        }

        /// <summary>
        /// Sorts the members by name.
        /// </summary>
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

        /// <inheritdoc/>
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
        /// <inheritdoc/>
        public override bool NeedSort => false;
    }

    /// <summary>
    /// A tooltip text for the symbol at the caret.
    /// </summary>
    public class QuickInfo : ICodeCompletionProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="QuickInfo"/> class with the image to show.
        /// </summary>
        public QuickInfo(int imageIndex)
        {
            ImageIndex = imageIndex;
        }

        /// <summary>
        /// Gets the index of the image shown beside the text.
        /// </summary>
        public int ImageIndex { get; }

        /// <summary>
        /// Gets or sets the images.
        /// </summary>
        public DisplayScaledAlphaImages Images { get; set; }

        /// <summary>
        /// Gets or sets the tooltip text.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Gets 1 when there is text, else 0.
        /// </summary>
        public int Count => string.IsNullOrEmpty(Text) ? 0 : 1;
    }

    /// <summary>
    /// A closing brace to insert after the caret.
    /// </summary>
    public class BraceInfo : ICodeCompletionProvider
    {
        /// <summary>
        /// Gets or sets the closing brace.
        /// </summary>
        public string Brace { get; set; }

        /// <summary>
        /// Gets 1 when there is a brace, else 0.
        /// </summary>
        public int Count => string.IsNullOrEmpty(Brace) ? 0 : 1;
    }

    /// <summary>
    /// A comment template to insert.
    /// </summary>
    public class CommentInfo : ICodeCompletionProvider
    {
        /// <summary>
        /// Gets or sets the comment text.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Gets 1 when there is text, else 0.
        /// </summary>
        public int Count => string.IsNullOrEmpty(Text) ? 0 : 1;
    }

    /// <summary>
    /// How the completion list chooses the item it focuses.
    /// </summary>
    public enum ItemFocusMode
    {
        /// <summary>
        /// The best match is only suggested (suggestion mode).
        /// </summary>
        Suggestion,
        /// <summary>
        /// The best matching item is selected.
        /// </summary>
        Selection,
        /// <summary>
        /// The item last displayed keeps the focus.
        /// </summary>
        LastDisplayed,
    }
}
