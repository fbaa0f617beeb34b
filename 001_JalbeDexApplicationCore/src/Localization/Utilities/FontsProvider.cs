namespace JalbeDex.ApplicationCore.Localization.Utilities;

public static class FontsProvider
{
    /// <summary>
    /// The bundled font that the Default font type draws with.
    /// </summary>
    public const string DefaultFontName = "Lato";

    /// <summary>
    /// A font family name reads the same in every language, so the name is returned as it is.
    /// </summary>
    public static string GetStaticLocalized(this string fontName) => fontName;
}
