/*
 * Serves TextMate themes from files next to a given theme file; grammar and injection lookups
 * always return null, so only themes come from it.
 */
using System.Collections.Generic;
using System.IO;
using TextMateSharp.Internal.Themes.Reader;
using TextMateSharp.Internal.Types;
using TextMateSharp.Registry;
using TextMateSharp.Themes;

namespace Veldevik.Syntax.Parsers.TextMate
{
    public class ThemeLocator : IRegistryOptions
    {
        private string themePath;

        public ThemeLocator(string themePath)
        {
            this.themePath = themePath;
        }

        public IRawTheme GetDefaultTheme()
        {
            // Resolves the default theme by passing the theme file's own name back through
            // GetTheme.
            return GetTheme(Path.GetFileName(themePath));
        }

        public IRawGrammar GetGrammar(string scopeName)
        {
            return null;
        }

        public ICollection<string> GetInjections(string scopeName)
        {
            return null;
        }

        public IRawTheme GetTheme(string scopeName)
        {
            // Names resolve relative to the theme's folder with "./" removed, so "./base.json"
            // becomes base.json; a missing file gives null instead of an exception.
            var path = Path.Combine(
                Path.GetDirectoryName(themePath),
                scopeName.Replace("./", string.Empty));

            if (!File.Exists(path))
                return null;

            using (StreamReader sr = new StreamReader(path))
            {
                return ThemeReader.ReadThemeSync(sr);
            }
        }
    }
}
