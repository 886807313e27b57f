using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Veldevik.Syntax.Lexer;
using TextMateSharp.Grammars;
using TextMateSharp.Internal.Themes.Reader;
using TextMateSharp.Registry;
using TextMateSharp.Themes;

namespace Veldevik.Syntax.Parsers.TextMate
{
    /// <summary>
    /// Represents a language support that is based on TextMate framework.
    /// </summary>
    public class LanguageDefinition
    {
        private Theme? theme;
        private IRawTheme? rawTheme;
        private IGrammar? grammar;
        private Language? language;
        private GrammarDefinition? grammarDefinition;

        /// <summary>
        /// Gets <see cref="Theme" /> object of a theme loaded by this
        /// <see cref="LanguageDefinition"/> or null.
        /// </summary>
        public Theme? Theme => theme;

        /// <summary>
        /// Gets <see cref="IRawTheme" /> object of a theme loaded by this
        /// <see cref="LanguageDefinition"/> or null.
        /// </summary>
        public IRawTheme? RawTheme => rawTheme;

        /// <summary>
        /// Gets Grammar instance of a language loaded by this
        /// <see cref="LanguageDefinition"/> or null.
        /// </summary>
        public IGrammar? Grammar => grammar;

        /// <summary>
        /// Gets <see cref="Language" /> object of a language loaded by this
        /// <see cref="LanguageDefinition"/> or null.
        /// </summary>
        public Language? Language => language;

        /// <summary>
        /// Gets <see cref="GrammarDefinition" /> object of a language loaded by this
        /// <see cref="LanguageDefinition"/> or null.
        /// </summary>
        public GrammarDefinition? GrammarDefinition => grammarDefinition;

        /// <summary>
        /// Gets <see cref="LanguageConfiguration" /> of loaded language or null.
        /// </summary>
        public LanguageConfiguration? Configuration => language?.Configuration;

        /// <summary>
        /// Gets <see cref="LanguageSnippets" /> of loaded language or null.
        /// </summary>
        public LanguageSnippets? Snippets => grammarDefinition?.LanguageSnippets;

        /// <summary>
        /// Gets theme colors or null.
        /// </summary>
        public IDictionary<string, object>? ThemeColors => rawTheme as IDictionary<string, object>;

        /// <summary>
        /// Gets list of bracket tokens of the language represented
        /// by this <see cref="LanguageDefinition"/>.
        /// </summary>
        public IList<string>[]? Brackets => language?.Configuration?.Brackets;

        /// <summary>
        /// Loads theme using theme name.
        /// </summary>
        /// <param name="themeName">The theme name.</param>
        public void LoadTheme(ThemeName themeName)
        {
            RegistryOptions registryOptions = new((TextMateSharp.Grammars.ThemeName)Enum.Parse(
                typeof(TextMateSharp.Grammars.ThemeName), themeName.ToString()));
            Registry registry = new(registryOptions);
            theme = registry.GetTheme();
            rawTheme = registryOptions.GetDefaultTheme();
        }

        /// <summary>
        /// Loads grammar from a language file extension with which it will be able to
        /// tokenize code.
        /// </summary>
        /// <param name="extension">The language file extension to load.</param>
        public void LoadGrammar(string extension)
        {
            RegistryOptions options = new(TextMateSharp.Grammars.ThemeName.Dark);
            Registry registry = new(options);

            Language? language = options.GetLanguageByExtension(extension);

            string? scope = language is not null ?
                options.GetScopeByLanguageId(language.Id) :
                options.GetScopeByExtension(extension);

            grammar = registry.LoadGrammar(scope);
            this.language = options.GetLanguageByExtension(extension);

            if (this.language is not null)
            {
                grammarDefinition = options.GetAvailableGrammarDefinitions()
                        .Where(x => string.Compare(x.Name, language.Id, true) == 0)
                        .FirstOrDefault();
            }
            else
                grammarDefinition = null;
        }

        /// <summary>
        /// Loads grammar from a JSON file at a specified path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>true if a JSON file is loaded successfully; otherwise, false.</returns>
        public bool LoadGrammarFromPath(string path)
        {
            GrammarDefinition? grammarDefinition = LoadGrammarDefinitionPath(path);
            IGrammar? grammar = null;

            if (grammarDefinition is not null)
            {
                // A file that is no grammar package (malformed JSON too) parses to a definition without contributes.
                var g = grammarDefinition.Contributes?.Grammars?.FirstOrDefault();

                if (g is not null)
                {
                    string grammarPath = Path.Combine(
                        Path.GetDirectoryName(path)!,
                        g.Path!);

                    RegistryOptions options = new(TextMateSharp.Grammars.ThemeName.Dark);
                    Registry registry = new(options);

                    grammar = registry.LoadGrammarFromPathSync(grammarPath, 0, new Dictionary<string, int>());
                }
            }

            if (grammar is not null && grammarDefinition is not null)
            {
                this.grammar = grammar;
                this.grammarDefinition = grammarDefinition;
                this.language = grammarDefinition.Contributes.Languages?.FirstOrDefault();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Loads theme parameters from a file at a specified path.
        /// </summary>
        /// <param name="path">The path to a file containing theme parameters.</param>
        /// <param name="options">Theme options.</param>
        /// <returns>true if a file is loaded successfully; otherwise, false.</returns>
        public bool LoadThemeFromPath(string path, IRegistryOptions? options = null)
        {
            try
            {
                using (Stream fs = new FileStream(
                    path,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.ReadWrite))
                {
                    return LoadThemeFromStream(fs, options ?? new ThemeLocator(path));
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Loads theme parameters from a stream.
        /// </summary>
        /// <param name="stream">The stream containing theme parameters.</param>
        /// <param name="options">Theme options.</param>
        /// <returns>true if a file is loaded successfully; otherwise, false.</returns>
        public bool LoadThemeFromStream(Stream stream, IRegistryOptions? options = null)
        {
            try
            {
                options ??= new RegistryOptions(TextMateSharp.Grammars.ThemeName.DarkPlus);
                using (var reader = new StreamReader(stream))
                {
                    rawTheme = ThemeReader.ReadThemeSync(reader);
                    theme = TextMateSharp.Themes.Theme.CreateFromRawTheme(
                        rawTheme,
                        options);
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Loads a grammar definition from a file at a specified path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>A <see cref="GrammarDefinition"/> object with grammar definition
        /// or null if there is a problem in loading.</returns>
        protected GrammarDefinition? LoadGrammarDefinitionPath(string path)
        {
            if (!File.Exists(path))
                return null;

            using (Stream fs = new FileStream(
                path,
                FileMode.Open,
                FileAccess.Read,
                FileShare.ReadWrite))
            {
                GrammarDefinition? grammarDefinition = GrammarDefinition.Parse(fs);

                Language? language = grammarDefinition?.Contributes?.Languages?.FirstOrDefault();

                if (language is not null)
                {
                    string configurationPath = Path.Combine(
                        Path.GetDirectoryName(path)!,
                        language.ConfigurationFile!);

                    language.Configuration = LoadLanguageConfigurationFromPath(
                        configurationPath);
                }

                Snippet? snippet =
                    grammarDefinition?.Contributes?.Snippets?.FirstOrDefault();

                if (snippet is not null)
                {
                    string snippetPath = Path.Combine(
                        Path.GetDirectoryName(path)!,
                        snippet.Path!);
                    grammarDefinition!.LanguageSnippets = LoadSnippetsFromPath(snippetPath);
                }

                return grammarDefinition;
            }
        }

        /// <summary>
        /// Loads language configuration from a file at specified path.
        /// </summary>
        /// <param name="path">The path to a file.</param>
        /// <returns><see cref="LanguageConfiguration"/> object or null if there is
        /// an error.</returns>
        protected LanguageConfiguration? LoadLanguageConfigurationFromPath(string path)
        {
            if (!File.Exists(path))
                return null;

            return LanguageConfiguration.LoadFromLocal(path);
        }

        /// <summary>
        /// Loads language snippets from a file.
        /// </summary>
        /// <param name="path">The path to a file.</param>
        /// <returns><see cref="LanguageSnippets"/> object or null if there is
        /// an error.</returns>
        protected LanguageSnippets? LoadSnippetsFromPath(string path)
        {
            if (!File.Exists(path))
                return null;

            return LanguageSnippets.LoadFromLocal(path);
        }
    }
}
