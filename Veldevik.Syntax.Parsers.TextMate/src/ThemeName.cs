/*
 * Enumerates theme choices: fifteen named themes numbered 0 to 14, then Custom as 15.
 */
namespace Veldevik.Syntax.Parsers.TextMate
{
    public enum ThemeName
    {
        Abbys,
        Dark,
        DarkPlus,
        DimmedMonokai,
        KimbieDark,
        Light,
        LightPlus,
        Monokai,
        QuietLight,
        Red,
        SolarizedDark,
        SolarizedLight,
        TomorrowNightBlue,
        HighContrastLight,
        HighContrastDark,
        Custom
    }
}
