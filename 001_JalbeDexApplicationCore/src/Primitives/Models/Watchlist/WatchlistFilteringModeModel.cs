/*
 * A filtering-mode option for the watchlist that shows a localized name based on its mode type.
 */
using JalbeDex.ApplicationCore.Localization.Notifications;
using JalbeDex.ApplicationCore.Primitives.Enums.Watchlist;
using JalbeDex.ApplicationCore.Utilities.Mappings;

#pragma warning disable MA0048 // Имя файла должно совпадать с именем первого класса верхнего уровня в нем.
namespace JalbeDex.ApplicationCore.Primitives.Models.Watchlist;

public class WatchlistFilteringModeModel(WatchlistFilteringMode type) : DynamicLocalizedNotifyPropertyChangedBase
{
    public WatchlistFilteringMode Type { get; set; } = type;

    /// <summary>
    /// Name is not stored. Each read looks up the translation key for the current Type, yet setting
    /// Type raises no change notification.
    /// </summary>
    [LocalizedProperty]
    public string Name => L[TranslationKeyMapper.WatchlistFilteringModeTranslations[Type]];
}

#pragma warning restore MA0048 // Имя файла должно совпадать с именем первого класса верхнего уровня в нем.
