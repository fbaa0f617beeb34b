using JalbeDex.ApplicationCore.Localization.Enums;
using JalbeDex.ApplicationCore.Localization.Services;

namespace JalbeDex.Presentation.Controls.Chart.Indicators;

/// <summary>
/// Texts of the NATR board, read through the application's localizer.
/// </summary>
public static class Translator
{
    public static string GetTranslationT(TranslationKey key) => L.Instance[key];
}
