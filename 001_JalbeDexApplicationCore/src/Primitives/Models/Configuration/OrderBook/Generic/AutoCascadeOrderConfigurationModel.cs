using JalbeDex.ApplicationCore.Localization.Notifications;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;

namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Generic;

/// <summary>
/// Модель настройки одного уровня авто‑лесенки: объём и дистанция уровня.
/// </summary>
public class AutoCascadeOrderConfigurationModel : DynamicLocalizedNotifyPropertyChangedBase
{
    #region Поля

    /// <summary>
    /// Коллекция всех уровней авто‑лесенки, в которой находится этот уровень.
    /// </summary>
    private readonly EnhancedObservableCollection<AutoCascadeOrderConfigurationModel> _collection;

    /// <summary>
    /// Дистанция уровня от стакана, в процентах.
    /// </summary>
    private decimal _distance;

    /// <summary>
    /// Объём уровня в процентах.
    /// По умолчанию равен 100 (100 %).
    /// </summary>
    private decimal _quantityPercent = 100;

    #endregion

    #region Свойства

    /// <summary>
    /// Инициализирует новый экземпляр <see cref="AutoCascadeOrderConfigurationModel"/>.
    /// </summary>
    /// <param name="collection">Коллекция всех уровней лесенки, в которой находится этот уровень.</param>
    public AutoCascadeOrderConfigurationModel(EnhancedObservableCollection<AutoCascadeOrderConfigurationModel> collection)
    {
        // The level reports its own edits to this collection; the same collection must contain
        // this level.
        _collection = collection;
    }

    /// <summary>
    /// Объём уровня, в процентах.
    /// При изменении уведомляет коллекцию об обновлении уровня.
    /// </summary>
    public decimal QuantityPercent
    {
        get => _quantityPercent;
        // Negatives become 0 before the limited-percent check, so the check never sees a negative
        // value.
        set => SetProperty(ref _quantityPercent, OrderBookPresetsUtilities.ValidateLimitedPercent(value > 0 ? value : 0), OnQuantityPercentChanged, d.bs.겢겗());
    }

    /// <summary>
    /// Дистанция от уровня стакана, в процентах.
    /// При изменении уведомляет коллекцию об обновлении уровня.
    /// </summary>
    public decimal Distance
    {
        get => _distance;
        // Distance is validated by the unlimited check without clamping negatives here, unlike the
        // quantity percent.
        set => SetProperty(ref _distance, OrderBookPresetsUtilities.ValidateUnlimitedZeroPercent(value), OnDistanceChanged, d.bs.걘겢());
    }
    #endregion

    /// <summary>
    /// Notifies the collection so views of all levels refresh after one level changes.
    /// </summary>
    private void OnQuantityPercentChanged()
    {
        _collection.UpdateItem(this);
    }

    /// <summary>
    /// Same collection refresh as for the quantity percent.
    /// </summary>
    private void OnDistanceChanged()
    {
        _collection.UpdateItem(this);
    }
}
