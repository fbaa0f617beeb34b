/*
 * Wraps a nullable TradingQuantityType, where null stands for a custom quantity, and builds
 * numbered labels from it.
 */
using JalbeDex.ApplicationCore.Localization.Notifications;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;

namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Generic;

/// <summary>
/// Модель настройки трейдингового количества
/// </summary>
public class TradingQuantityTypeConfigurationModel : DynamicLocalizedNotifyPropertyChangedBase
{
    public readonly TradingQuantityType? Type;
    public TradingQuantityTypeConfigurationModel(TradingQuantityType? type)
    {
        Type = type;
    }

    [LocalizedProperty]
    public string Name => Type.HasValue ? L.TradingQuantityTypeText + d.bs.겒거() + (int)Type.Value : L.CustomTradingQuantityText;

    [LocalizedProperty]
    public string DisplayName => Type.HasValue ? L.TradingQuantityTypeText + d.bs.겒거() + (int)Type.Value : string.Empty;
}
