/*
 * Wraps one TradeTickRenderType value and derives its display name through the translation key
 * mapper.
 */
using JalbeDex.ApplicationCore.Localization.Notifications;
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using JalbeDex.ApplicationCore.Utilities.Mappings;

namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Generic;

public class TradeTickRenderConfigurationModel : DynamicLocalizedNotifyPropertyChangedBase
{
    public readonly TradeTickRenderType Type;
    public TradeTickRenderConfigurationModel(TradeTickRenderType type)
    {
        Type = type;
    }

    /// <summary>
    /// Computed on each read; no text is stored in the instance.
    /// </summary>
    public string Name => L[TranslationKeyMapper.TradeTickRenderNames[Type]];
}
