/*
 * Wraps one OrderBookTradePanelPosition value and derives a display name from its translation key.
 */
using JalbeDex.ApplicationCore.Localization.Notifications;
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using JalbeDex.ApplicationCore.Utilities.Mappings;

namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Generic;

public class OrderBookTradePanelPositionConfigurationModel : DynamicLocalizedNotifyPropertyChangedBase
{
    public readonly OrderBookTradePanelPosition Type;
    public OrderBookTradePanelPositionConfigurationModel(OrderBookTradePanelPosition type)
    {
        Type = type;
    }

    /// <summary>
    /// The key is looked up in the OrderBookSubInfoPositionNames table, indexed by this enum's
    /// value.
    /// </summary>
    public string Name => L[TranslationKeyMapper.OrderBookSubInfoPositionNames[Type]];
}
