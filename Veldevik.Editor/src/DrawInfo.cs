/*
 * Holds what is needed to draw one piece of editor text: its string, selection flag, styles,
 * character and line position, gutter image and page. These are plain read/write properties with
 * no checks. Reset returns every field to a start state, so one instance can be filled, drawn and
 * reused.
 */
using System;

namespace Veldevik.Editor
{
    /// <include file='Editor.xml' path='docs/class[@name="TDrawInfo"]/*'/>
    public class DrawInfo : IDrawInfo
    {
        private string text = "";
        /// <include file='Editor.xml' path='docs/property[@name="Text"]/*'/>
        public string Text
        {
            get { return text; }
            // Stored without checks, so Text can become null here even though it starts and resets
            // as an empty string.
            set { text = value; }
        }

        private bool selection = false;
        /// <include file='Editor.xml' path='docs/property[@name="Selection"]/*'/>
        public bool Selection
        {
            get { return selection; }
            set { selection = value; }
        }

        /// <summary>
        /// Left at its type's default until Reset runs, so a new object and a reset one differ in
        /// Style.
        /// </summary>
        private Syntax.StringItemInfo style;
        /// <include file='Editor.xml' path='docs/property[@name="Style"]/*'/>
        public Syntax.StringItemInfo Style
        {
            get { return style; }
            set { style = value; }
        }

        private Syntax.TextStyle textStyle = 0;
        /// <include file='Editor.xml' path='docs/property[@name="TextStyle"]/*'/>
        public Syntax.TextStyle TextStyle
        {
            get { return textStyle; }
            set { textStyle = value; }
        }

        /// <summary>
        /// Char, Line, GutterImage and Page all start at -1, the same value Reset writes back.
        /// </summary>
        private int ch = -1;
        /// <include file='Editor.xml' path='docs/property[@name="Char"]/*'/>
        public int Char
        {
            get { return ch; }
            set { ch = value; }
        }

        private int line = -1;
        /// <include file='Editor.xml' path='docs/property[@name="Line"]/*'/>
        public int Line
        {
            get { return line; }
            set { line = value; }
        }

        private int gutterImage = -1;
        /// <include file='Editor.xml' path='docs/property[@name="GutterImage"]/*'/>
        public int GutterImage
        {
            get { return gutterImage; }
            set { gutterImage = value; }
        }

        private int page = -1;
        /// <include file='Editor.xml' path='docs/property[@name="Page"]/*'/>
        public int Page
        {
            get { return page; }
            set { page = value; }
        }

        /// <include file='Editor.xml' path='docs/method[@name="Reset"]/*'/>
        public void Reset()
        {
            this.text = "";
            this.selection = false;
            this.textStyle = 0;
            this.ch = -1;
            this.line = -1;
            this.page = -1;
            this.gutterImage = -1;
            this.style = new Syntax.StringItemInfo();
            // Only Reset sets Data to 255 on a new Style; the field's initial value never gets it.
            this.style.Data = 255;
        }
    }
}
