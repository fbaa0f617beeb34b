/*
 * Wraps one OrderBookLevelThickness value; of its display names, only one case goes through a
 * translation key.
 */
using JalbeDex.ApplicationCore.Localization.Notifications;
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using JalbeDex.ApplicationCore.Localization.Enums;

namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Generic;

public class OrderBookLevelThicknessConfigurationModel : DynamicLocalizedNotifyPropertyChangedBase
{
    public readonly OrderBookLevelThickness Type;
    public OrderBookLevelThicknessConfigurationModel(OrderBookLevelThickness type)
    {
        Type = type;
    }

    /// <summary>
    /// The five pixel cases each take their text from their own call instead of L, FullRow is
    /// translated, and any other value falls back to Type.ToString().
    /// </summary>
    public string Name => Type switch
    {
        OrderBookLevelThickness.Pixel1 => d.bs.겢걑(),
        OrderBookLevelThickness.Pixel2 => d.bs.겢걆(),
        OrderBookLevelThickness.Pixel3 => d.bs.겢걪(),
        OrderBookLevelThickness.Pixel4 => d.bs.겢겎(),
        OrderBookLevelThickness.Pixel5 => d.bs.겢겍(),
        OrderBookLevelThickness.FullRow => L[TranslationKey.OrderBookLevelThicknessFullRow],
        _ => Type.ToString()
    };
}
