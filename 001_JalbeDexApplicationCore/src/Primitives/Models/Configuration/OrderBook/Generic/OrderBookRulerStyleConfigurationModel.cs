/*
 * Wraps one OrderBookRulerStyle value and derives its display name through the translation key
 * mapper.
 */
using JalbeDex.ApplicationCore.Localization.Notifications;
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using JalbeDex.ApplicationCore.Utilities.Mappings;

namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Generic;

public class OrderBookRulerStyleConfigurationModel : DynamicLocalizedNotifyPropertyChangedBase
{
    public readonly OrderBookRulerStyle Type;
    public OrderBookRulerStyleConfigurationModel(OrderBookRulerStyle type)
    {
        Type = type;
    }

    /// <summary>
    /// Evaluated on each read: Type selects a key, and L is indexed with it.
    /// </summary>
    public string Name => L[TranslationKeyMapper.OrderBookRulerStyleNames[Type]];
}
