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
        /// <summary>
        /// No style.
        /// </summary>
        None = 0,
        /// <summary>
        /// Regular text (the same as <see cref="None"/>).
        /// </summary>
        Regular = 0,
        /// <summary>
        /// Bold text.
        /// </summary>
        Bold = 1,
        /// <summary>
        /// Italic text.
        /// </summary>
        Italic = 2,
        /// <summary>
        /// Underlined text.
        /// </summary>
        Underline = 4,
        /// <summary>
        /// Struck-out text.
        /// </summary>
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
        /// <summary>
        /// Initializes a new instance of the <see cref="LexScheme"/> class with no styles.
        /// </summary>
        public LexScheme()
        {
            Styles = new LexStyles();
        }

        /// <inheritdoc/>
        public string FileType { get; set; } = string.Empty;

        /// <inheritdoc/>
        public IList<LexStyle> Styles { get; }
    }

    /// <summary>
    /// The style list of a scheme; it numbers the styles added to it.
    /// </summary>
    public class LexStyles : System.Collections.ObjectModel.Collection<LexStyle>
    {
        /// <summary>
        /// Inserts a style and renumbers the styles from the index on.
        /// </summary>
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
        /// <summary>
        /// Initializes a new instance of the <see cref="LexStyle"/> class for a scheme.
        /// </summary>
        public LexStyle(ILexScheme scheme)
        {
            Scheme = scheme;
        }

        /// <summary>
        /// Gets the scheme the style belongs to.
        /// </summary>
        public ILexScheme Scheme { get; }

        /// <summary>
        /// Gets or sets the name of the style.
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the text colour.
        /// </summary>
        public Color ForeColor { get; set; }

        /// <summary>
        /// Gets or sets the background colour (Color.Empty for none).
        /// </summary>
        public Color BackColor { get; set; } = Color.Empty;

        /// <summary>
        /// Gets or sets the font style.
        /// </summary>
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
