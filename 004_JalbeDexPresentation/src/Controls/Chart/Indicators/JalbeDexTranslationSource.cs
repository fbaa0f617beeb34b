using JalbeDex.ApplicationCore.Localization.Enums;
using JalbeDex.ApplicationCore.Localization.Services;

namespace JalbeDex.Presentation.Controls.Chart.Indicators;

/// <summary>
/// Texts for the indicators, read through the application's localizer, and the number format the
/// open interest labels use.
/// </summary>
public sealed class JalbeDexTranslationSource
{
    public static JalbeDexTranslationSource Instance { get; } = new();

    /// <summary>
    /// One decimal place, as in "1.5M".
    /// </summary>
    public string N1d => "0.0";

    public string this[TranslationKey key] => L.Instance[key];

    private JalbeDexTranslationSource() { }
}
