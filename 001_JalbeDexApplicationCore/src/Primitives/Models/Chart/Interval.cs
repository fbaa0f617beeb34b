/*
 * Represents a chart time interval, pairing a raw value such as "5m" with a name localized from a
 * translation key, a short label and a favorite flag set through SetProperty.
 */
using JalbeDex.ApplicationCore.Localization;
using JalbeDex.ApplicationCore.Localization.Enums;
using JalbeDex.ApplicationCore.Localization.Notifications;

namespace JalbeDex.ApplicationCore.Primitives.Models.Chart;

/// <summary>
/// Time Interval.
/// </summary>
public class Interval(TranslationKey nameTranslationKey, string value) : DynamicLocalizedNotifyPropertyChangedBase
{
    public string Value { get; set; } = value;

    public TranslationKey NameTranslationKey { get; set; } = nameTranslationKey;

    [LocalizedProperty]
    public string Name => L[NameTranslationKey];

    /// <summary>
    /// Only "1m" shortens to "m"; any other value is just uppercased, so "5m" becomes "5M".
    /// </summary>
    public string ShortLabel => Value == "1m" ? "m" : Value.ToUpperInvariant();

    public bool IsFavorite
    {
        get;
        set => SetProperty(ref field, value);
    }

    /// <summary>
    /// A single shared instance, so toggling IsFavorite on it affects every holder of Default.
    /// </summary>
    public static readonly Interval Default = new(TranslationKey.FiveMinutes , "5m");
}
