/*
 * Wraps one OrderBookPnlStyle value and derives its display name through the translation key
 * mapper.
 */
using JalbeDex.ApplicationCore.Localization.Notifications;
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using JalbeDex.ApplicationCore.Utilities.Mappings;

namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Generic;

public class OrderBookPnlStyleConfigurationModel : DynamicLocalizedNotifyPropertyChangedBase
{
    public readonly OrderBookPnlStyle Type;
    public OrderBookPnlStyleConfigurationModel(OrderBookPnlStyle type)
    {
        Type = type;
    }

    /// <summary>
    /// Recomputed on each read from the key mapped to Type.
    /// </summary>
    public string Name => L[TranslationKeyMapper.OrderBookPnlStyleNames[Type]];
}
