using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Utilities;
using System.ComponentModel;

namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Preset;

/// <summary>
/// Модель количества в единицах торговли.
/// Может быть локально переопределено; без переопределения
/// значение берётся из соответствующего пресета.
/// </summary>
public class QuantityModel : NotifyPropertyChangedBase, IDisposable
{
    #region Поля

    /// <summary>
    /// Единица торговли для данного количества.
    /// </summary>
    private readonly TradingUnitType _tradingUnitType;

    /// <summary>
    /// Пресет единиц по умолчанию для данного типа единиц торговли.
    /// Когда <see cref="_localQuantity"/> равен null, значение берётся из него.
    /// </summary>
    private readonly OrderBookDefaultQuantityModel _defaultQuantityModel;

    /// <summary>
    /// Значение типа торгового количества, определяющее слот пресета,
    /// из которого извлекается значение по умолчанию.
    /// </summary>
    private readonly TradingQuantityType _quantityType;

    /// <summary>
    /// Событие, уведомляющее об изменении локального количества;
    /// передаёт тип торгового количества этой модели.
    /// </summary>
    public event EventHandler<TradingQuantityType>? QuantityChanged;

    /// <summary>
    /// Локально переопределённое значение количества.
    /// Если равно null, значение берётся из пресета (<see cref="_defaultQuantityModel"/>).
    /// </summary>
    private decimal? _localQuantity;

    #endregion

    #region Свойства

    /// <summary>
    /// Единица торговли.
    /// </summary>
    public TradingUnitType TradingUnitType => _tradingUnitType;

    /// <summary>
    /// Selects which slot of the preset supplies the default when no local override is set.
    /// </summary>
    public TradingQuantityType QuantityType => _quantityType;

    #endregion

    #region Конструкторы

    /// <summary>
    /// Инициализирует новый экземпляр <see cref="QuantityModel"/>.
    /// Подписывается на изменение пресета, чтобы уведомлять об изменении
    /// количества, пока локальное значение не задано.
    /// </summary>
    /// <param name="defaultQuantityModel">Пресет со значениями по умолчанию.</param>
    /// <param name="quantityType">Тип торгового количества.</param>
    public QuantityModel(OrderBookDefaultQuantityModel defaultQuantityModel, TradingQuantityType quantityType)
    {
        // The preset is kept for the lifetime of this model; its PropertyChanged subscription
        // holds this instance until Dispose is called.
        _defaultQuantityModel = defaultQuantityModel;
        _quantityType = quantityType;

        // The unit is copied once from the preset, so a later change of the preset's unit does not
        // reach this model.
        _tradingUnitType = defaultQuantityModel.TradingUnitType;

        _defaultQuantityModel.PropertyChanged += OnPresetPropertyChanged;
    }

    /// <summary>
    /// Обработчик изменения свойств пресета.
    /// При обновлении значения в пресете уведомляет об изменении количества,
    /// если локальное переопределение не задано.
    /// </summary>
    /// <param name="sender">Источник события.</param>
    /// <param name="a">Аргументы события с именем изменённого свойства.</param>
    private void OnPresetPropertyChanged(object? sender, PropertyChangedEventArgs a)
    {
        // Preset changes are forwarded only while no override is set, because an override hides
        // the preset value.
        if (a.PropertyName == d.bs.걝걿() && !_localQuantity.HasValue)
            OnPropertyChanged(d.bs.걝걿());
    }

    #endregion

    #region Методы

    /// <summary>
    /// Текущее количество: локальное значение, если оно задано, иначе значение пресета.
    /// Установка задаёт локальное переопределение; отрицательные значения заменяются нулём.
    /// </summary>
    public decimal Quantity
    {
        // A zero override still wins over the preset: 0 is a value, and only null falls back.
        get => _localQuantity ?? _defaultQuantityModel.Quantity;
        // Any assignment creates an override, even one equal to the preset value. Negative input
        // is clamped, so -5 is stored as 0 and IsModified becomes true.
        set => SetProperty(ref _localQuantity, value > 0 ? value : 0, OnLocalQuantityChanged, d.bs.걝걿());
    }

    /// <summary>
    /// Локальное значение количества, переопределяющее пресет.
    /// Устанавливайте null, чтобы сбросить переопределение и
    /// снова брать значение из пресета.
    /// </summary>
    public decimal? LocalQuantity
    {
        get => _localQuantity;
        set
        {
            // Unlike the Quantity setter, this stores the value unclamped and raises neither the
            // equality check nor QuantityChanged.
            _localQuantity = value;

            // Both notifications are raised because Quantity and the override flag depend on this
            // field.
            OnPropertyChanged(d.bs.걝걿());
            OnPropertyChanged(d.bs.걘걘());
        }
    }

    /// <summary>
    /// Указывает, задано ли локальное переопределение значения.
    /// </summary>
    public bool IsModified => _localQuantity.HasValue;

    /// <summary>
    /// Сбрасывает локальное переопределение, и модель снова
    /// начинает отражать значение пресета.
    /// </summary>
    public void Reset()
    {
        // Reset raises no QuantityChanged, although the effective quantity may change to the
        // preset value.
        _localQuantity = null;
        OnPropertyChanged(d.bs.걝걿());
        OnPropertyChanged(d.bs.걘걘());
    }

    /// <summary>
    /// Отписывается от событий пресета.
    /// </summary>
    public void Dispose()
    {
        // Without this, the preset keeps this model alive and keeps calling its handler.
        _defaultQuantityModel.PropertyChanged -= OnPresetPropertyChanged;
    }

    /// <summary>
    /// Runs only when SetProperty actually changed the stored value, so repeated equal assignments
    /// raise no event.
    /// </summary>
    private void OnLocalQuantityChanged()
    {
        OnPropertyChanged(d.bs.걘걘());

        QuantityChanged?.Invoke(this, QuantityType);
    }

    #endregion
}
