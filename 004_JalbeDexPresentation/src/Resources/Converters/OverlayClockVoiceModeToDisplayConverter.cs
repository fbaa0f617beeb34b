/*
 * Shows the display name of the speech system chosen for the overlay clock voice. Windows mode
 * gets one translated name, and every other mode value, including undefined ones, gets the
 * WebSpeech name; both are read from L.Instance by TranslationKey.
 */
using System.Globalization;
using System.Windows.Data;

using JalbeDex.ApplicationCore.Localization.Enums;
using JalbeDex.ApplicationCore.Localization.Services;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;

namespace JalbeDex.Presentation.Resources.Converters;

/// <summary>
/// Maps persisted overlay clock voice mode to a localized product system name (Windows or WebSpeech).
/// </summary>
public sealed class OverlayClockVoiceModeToDisplayConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not OverlayClockVoiceMode mode)
            return string.Empty;

        return mode == OverlayClockVoiceMode.Windows
            ? L.Instance[TranslationKey.VoiceWindowsSystemName]
            : L.Instance[TranslationKey.VoiceWebSpeechSystemName];
    }

    /// <summary>
    /// Returns DoNothing, so the display text is never written back to the setting.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => Binding.DoNothing;
}
