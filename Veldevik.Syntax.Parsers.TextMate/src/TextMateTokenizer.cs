using System.ComponentModel;
using System.IO;

namespace Veldevik.Syntax.Parsers.TextMate
{
    /// <summary>
    /// A <see cref="TextMateParser"/> that another parser keeps inside it for highlighting, folding and
    /// indentation: the grammar comes from a language extension, the text is reparsed on demand,
    /// and a theme can be loaded from a file or a stream.
    /// </summary>
    [ToolboxItem(false)]
    [DesignerCategory("Code")]
    public class TextMateTokenizer : TextMateParser
    {
        private string languageExtension = string.Empty;

        /// <summary>
        /// Gets or sets the file extension (such as ".cpp") whose grammar tokenizes the text.
        /// </summary>
        public string LanguageExtension
        {
            get => languageExtension;
            set
            {
                if (languageExtension != value)
                {
                    languageExtension = value ?? string.Empty;
                    UpdateGrammar();
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the text changed since it was last parsed.
        /// </summary>
        [Browsable(false)]
        public bool IsDirty { get; set; }

        /// <summary>
        /// Reparses the text when it changed since it was last parsed.
        /// </summary>
        public void ReparseIfNeeded()
        {
            if (IsDirty)
            {
                IsDirty = false;
                ReparseText();
            }
        }

        /// <summary>
        /// Loads a theme from a file and makes it the <see cref="ThemeName.Custom"/> theme.
        /// </summary>
        /// <param name="path">The path to a theme file; includes resolve next to it.</param>
        /// <returns>true if the theme is loaded; otherwise, false.</returns>
        public bool LoadThemeFromPath(string path)
        {
            return OnCustomThemeLoaded(LanguageDefinition.LoadThemeFromPath(path));
        }

        /// <summary>
        /// Loads a theme from a stream and makes it the <see cref="ThemeName.Custom"/> theme.
        /// </summary>
        /// <param name="stream">The stream containing the theme.</param>
        /// <returns>true if the theme is loaded; otherwise, false.</returns>
        public bool LoadThemeFromStream(Stream stream)
        {
            return OnCustomThemeLoaded(LanguageDefinition.LoadThemeFromStream(stream));
        }

        /// <inheritdoc/>
        protected override string GetGrammarExtension()
        {
            return languageExtension != string.Empty ? languageExtension : base.GetGrammarExtension();
        }

        private bool OnCustomThemeLoaded(bool loaded)
        {
            // The styles made from the previous theme are dropped, also when it was custom too.
            if (loaded)
            {
                if (ThemeName == ThemeName.Custom)
                    OnThemeNameChanged();
                else
                    ThemeName = ThemeName.Custom;
            }

            return loaded;
        }
    }
}
