/*
 * Wraps one GeneratedPresetMathType value and derives its display name from the matching
 * translation key.
 */
using JalbeDex.ApplicationCore.Localization.Notifications;
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using JalbeDex.ApplicationCore.Utilities.Mappings;

namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Generic;

public class GeneratedPresetMathConfigurationModel(GeneratedPresetMathType type) : DynamicLocalizedNotifyPropertyChangedBase
{
    /// <summary>
    /// Set once from the primary constructor parameter and never reassigned.
    /// </summary>
    public readonly GeneratedPresetMathType Type = type;

    [LocalizedProperty]
    public string Name => L[TranslationKeyMapper.GeneratedPresetMathNames[Type]];
}
