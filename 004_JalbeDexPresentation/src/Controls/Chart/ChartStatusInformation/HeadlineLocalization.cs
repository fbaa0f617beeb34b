using JalbeDex.ApplicationCore.Localization.Enums;
using JalbeDex.ApplicationCore.Localization.Services;

namespace JalbeDex.Presentation.Controls.Chart.ChartStatusInformation;

/// <summary>
/// Texts of the chart's status line, asked for by dotted names ("Headline.NextCandleClosing") that
/// are the translation keys without their dots.
/// </summary>
internal static class HeadlineLocalization
{
    public static string GetString(string name) =>
        Enum.TryParse(name.Replace(".", string.Empty), out TranslationKey key) ? L.Instance[key] : name;
}
