using JalbeDex.ApplicationCore.Localization.Enums;
using JalbeDex.ApplicationCore.Localization.Services;

namespace JalbeDex.Presentation.Controls.Chart.Indicators;

/// <summary>
/// Pieces of the heatmap's density labels: the currency mark between price and volume and the
/// volume suffixes, read through the application's localizer.
/// </summary>
public static class I18nHelper
{
    public static string Currency(string currencySymbol) => $" {currencySymbol} ";

    public static string VolumeB() => L.Instance[TranslationKey.BAbbreviation];

    public static string VolumeM() => L.Instance[TranslationKey.MAbbreviation];

    public static string VolumeK() => L.Instance[TranslationKey.KAbbreviation];

    /// <summary>
    /// Put in front of a volume that was taken off the book.
    /// </summary>
    public static string VolumeRemoved() => "-";
}
