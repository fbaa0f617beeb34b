using JalbeDex.ApplicationCore.Localization.Notifications;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;

namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Generic;

/// <summary>
/// Модель настройки одного уровня лесенки: объём и дистанция уровня.
/// </summary>
public class CascadeOrderConfigurationModel : DynamicLocalizedNotifyPropertyChangedBase
{
    #region Поля

    /// <summary>
    /// Коллекция всех уровней лесенки, в которой находится этот уровень.
    /// </summary>
    private readonly EnhancedObservableCollection<CascadeOrderConfigurationModel> _collection;

    /// <inheritdoc cref="HasCustomQuantity"/>
    private bool _hasCustomQuantity;

    /// <inheritdoc cref="TradingQuantityType"/>
    private TradingQuantityTypeConfigurationModel _tradingQuantityType;

    /// <inheritdoc cref="Distance"/>
    private decimal _distance;

    /// <inheritdoc cref="Quantity"/>
    private decimal _quantity = 100;

    #endregion

    #region Свойства

    /// <summary>
    /// Инициализирует новый экземпляр <see cref="CascadeOrderConfigurationModel"/>.
    /// </summary>
    /// <param name="type">
    /// Тип торгового объёма, который изначально задаётся уровню.
    /// </param>
    /// <param name="collection">Коллекция всех уровней лесенки.</param>
    public CascadeOrderConfigurationModel(TradingQuantityType? type, EnhancedObservableCollection<CascadeOrderConfigurationModel> collection)
    {
        // Levels report their changes to this collection, so it must be the one holding them.
        _collection = collection;

        // A null type yields the custom-quantity option.
        _tradingQuantityType = new(type);
        _hasCustomQuantity = !type.HasValue;
    }

    /// <summary>
    /// Индивидуально задан объём или нет.
    /// Обновляется при смене <see cref="TradingQuantityType"/>.
    /// </summary>
    public bool HasCustomQuantity
    {
        get => _hasCustomQuantity;
        // Also set from the TradingQuantityType setter; a direct assignment can disagree with the
        // current type.
        set => SetProperty(ref _hasCustomQuantity, value, d.bs.겢걀());
    }

    /// <summary>
    /// Тип торгового объёма уровня.
    /// При изменении обновляет <see cref="HasCustomQuantity"/> и уведомляет коллекцию.
    /// </summary>
    public TradingQuantityTypeConfigurationModel TradingQuantityType
    {
        get => _tradingQuantityType;
        set
        {
            // Nothing runs when the new model equals the current one.
            SetNotNullableProperty(ref _tradingQuantityType, value, OnTradingQuantityTypeChanged, d.bs.겢건());

            void OnTradingQuantityTypeChanged()
            {
                // A type without a value means the user enters the quantity on the level.
                HasCustomQuantity = !value.Type.HasValue;

                // The collection is told after the flag is updated, so listeners see both changes.
                _collection.UpdateItem(this);
            }
        }
    }

    /// <summary>
    /// Объём уровня в единицах торговли.
    /// При изменении уведомляет коллекцию об обновлении уровня.
    /// </summary>
    public decimal Quantity
    {
        get => _quantity;
        // Negatives are stored as 0; the default of 100 is in trading units.
        set => SetProperty(ref _quantity, value > 0 ? value : 0, OnQuantityChanged, d.bs.걝걿());
    }

    /// <summary>
    /// Дистанция от уровня стакана, в процентах.
    /// При изменении уведомляет коллекцию об обновлении уровня.
    /// </summary>
    public decimal Distance
    {
        get => _distance;
        // Same distance validation as the auto-ladder levels.
        set => SetProperty(ref _distance, OrderBookPresetsUtilities.ValidateUnlimitedZeroPercent(value), OnDistanceChanged, d.bs.걘겢());
    }
    #endregion

    /// <summary>
    /// Each edit refreshes the level's entry in the collection.
    /// </summary>
    private void OnQuantityChanged()
    {
        _collection.UpdateItem(this);
    }

    private void OnDistanceChanged()
    {
        _collection.UpdateItem(this);
    }
}
