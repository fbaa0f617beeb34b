/*
 * Wraps one BreakEvenStopStyle value for selection lists and gives it a display name looked up
 * through the translation key mapper.
 */
using JalbeDex.ApplicationCore.Localization.Notifications;
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using JalbeDex.ApplicationCore.Utilities.Mappings;

namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Generic;

public class BreakEvenStopStyleConfigurationModel : DynamicLocalizedNotifyPropertyChangedBase
{
    public readonly BreakEvenStopStyle Type;
    public BreakEvenStopStyleConfigurationModel(BreakEvenStopStyle type)
    {
        Type = type;
    }

    /// <summary>
    /// Evaluated on each read; nothing is cached.
    /// </summary>
    public string Name => L[TranslationKeyMapper.BreakEvenStopStyleNames[Type]];
}
