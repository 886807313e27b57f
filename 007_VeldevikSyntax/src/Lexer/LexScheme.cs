using System;
using System.Collections.Generic;
using System.Drawing;

namespace Veldevik.Syntax.Lexer
{
    /// <summary>
    /// Returns the token read by a lexer procedure from the current position.
    /// </summary>
    public delegate int LexerProc();

    /// <summary>
    /// Font style of a lexer style.
    /// </summary>
    [Flags]
    public enum LexFontStyle
    {
        None = 0,
        Regular = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4,
        Strikeout = 8,
    }

    /// <summary>
    /// Holds the language name and the styles that tokens are coloured with.
    /// </summary>
    public interface ILexScheme
    {
        /// <summary>
        /// Gets or sets the file type (language) of the scheme, e.g. "css".
        /// </summary>
        string FileType { get; set; }

        /// <summary>
        /// Gets the styles; a style's index in this list is the style number returned by the lexer.
        /// </summary>
        IList<LexStyle> Styles { get; }
    }

    /// <summary>
    /// Holds the language name and the styles that tokens are coloured with.
    /// </summary>
    public class LexScheme : ILexScheme
    {
        public LexScheme()
        {
            Styles = new LexStyles();
        }

        public string FileType { get; set; } = string.Empty;

        public IList<LexStyle> Styles { get; }
    }

    /// <summary>
    /// The style list of a scheme; it numbers the styles added to it.
    /// </summary>
    public class LexStyles : System.Collections.ObjectModel.Collection<LexStyle>
    {
        protected override void InsertItem(int index, LexStyle item)
        {
            base.InsertItem(index, item);
            for (int i = index; i < Count; i++)
                this[i].Index = i;
        }
    }

    /// <summary>
    /// Describes how the text of a token is drawn.
    /// </summary>
    public class LexStyle
    {
        public LexStyle(ILexScheme scheme)
        {
            Scheme = scheme;
        }

        public ILexScheme Scheme { get; }

        public string Name { get; set; } = string.Empty;

        public Color ForeColor { get; set; }

        public Color BackColor { get; set; } = Color.Empty;

        public LexFontStyle FontStyle { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the style marks plain text, such as comments and strings.
        /// </summary>
        public bool PlainText { get; set; }

        /// <summary>
        /// Gets or sets the style number (the index in the scheme's styles).
        /// </summary>
        public int Index { get; set; }
    }
}
