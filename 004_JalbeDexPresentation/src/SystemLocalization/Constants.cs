namespace JalbeDex.Presentation.SystemLocalization;

/// <summary>
/// Languages the authentication texts come in, by their two-letter ISO code.
/// </summary>
internal static class Constants
{
    internal static class SystemLanguage
    {
        internal static readonly LanguageCode Russian = new("ru");
        internal static readonly LanguageCode English = new("en");
    }

    internal sealed record LanguageCode(string Code);
}
