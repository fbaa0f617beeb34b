using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Utilities;

namespace JalbeDex.ApplicationCore.Services.TrailingStop;
/// <summary>
/// Лёгкий помощник для симулирования trailing-stop на клиенте/hot-path.
/// Не делает БД, не блокирует потоки.
///
/// Поведение:
/// - статусы: NotActivated -> Activated (если цена достигла activationPrice) -> trailing logic -> Triggered.
/// - для Sell: activationPrice — порог вверх (price >= activationPrice).
/// - для Buy: activationPrice — порог вниз (price <= activationPrice).
/// - если trailing уже активирован, мы отстаём на callbackRatePercent:
///   - для Sell: peak = max(peak, price); trailingStop = peak * (1 - cb/100)
///   - для Buy: valley = min(valley, price); trailingStop = valley * (1 + cb/100)
/// - срабатывание (Triggered) — когда для Sell price <= trailingStop, для Buy price >= trailingStop.
///
/// События сигнализируют об изменениях, e.g. Activated(activationPrice), TrailingMoved(newStop), Triggered(price).
/// </summary>
public sealed class TrailingStopSimulator
{
    private readonly TradingOperationType _side;      // Buy / Sell
    private readonly decimal _activationPrice;
    private readonly decimal _callbackRatePercent;    // percent, e.g. 0.5 for 0.5%
    private readonly decimal _tickSize;               // tick size for price rounding

    private bool _activated;
    /// <summary>
    /// Only meaningful once activated; before that it stays zero and is never compared.
    /// </summary>
    private decimal _peak;           // peak for Sell, valley for Buy
    private decimal _trailingStop;

    private bool _triggered;

    public event Action<decimal>? Activated;
    public event Action<decimal>? TrailingMoved;
    public event Action<decimal>? Triggered;

    public TrailingStopSimulator(TradingOperationType side, decimal activationPrice, decimal callbackRatePercent, decimal tickSize)
    {
        // A zero or negative tick size would make flooring meaningless, so it is rejected up
        // front.
        if (tickSize <= 0m)
            throw new ArgumentOutOfRangeException(nameof(tickSize), tickSize, "Tick size must be greater than zero.");

        _side = side;
        _activationPrice = activationPrice;
        _callbackRatePercent = callbackRatePercent;
        _tickSize = tickSize;
    }

    public bool IsActivated => _activated;
    public decimal TrailingStopPrice => _trailingStop;
    public bool IsTriggered => _triggered;
    public decimal ActivationPrice => _activationPrice;

    /// <summary>
    /// Вызывать на каждый тик / mid-price.
    /// </summary>
    public void OnPriceUpdate(decimal price)
    {
        // Once triggered the simulator is terminal: later prices raise no events and change no
        // state.
        if (_triggered) return;

        if (!_activated)
        {
            var meetsActivation = _side == TradingOperationType.Sell
                ? price >= _activationPrice
                : price <= _activationPrice;

            if (meetsActivation)
            {
                // The activating price itself seeds the peak or valley, not the activation price,
                // so a gap past the threshold starts trailing from the actual price.
                _activated = true;
                _peak = price;
                _trailingStop = ComputeTrailingFromPeak(price);
                // Activated reports the configured threshold, not the price that crossed it;
                // listeners wanting that price use the TrailingMoved stop.
                Activated?.Invoke(_activationPrice);
                TrailingMoved?.Invoke(_trailingStop);
            }
            // The activating tick is never tested against the stop, so activation and triggering
            // cannot happen on the same price.
            return;
        }

        // уже активирован — проверим trigger
        if (_side == TradingOperationType.Sell)
        {
            // The trigger check runs before the peak update, so a tick can only trigger against
            // the stop set by earlier ticks.
            if (price <= _trailingStop)
            {
                _triggered = true;
                Triggered?.Invoke(price);
                return;
            }
            // update peak and potential trailingStop
            if (price > _peak)
            {
                _peak = price;
            }
            else
            {
                // no new peak; nothing else to do
                return;
            }
        }
        else // Buy
        {
            if (price >= _trailingStop)
            {
                _triggered = true;
                Triggered?.Invoke(price);
                return;
            }
            // update valley
            if (price < _peak) // _peak reused as "valley" for Buy side
            {
                _peak = price;
            }
            else
            {
                return;
            }
        }

        // moved peak/valley -> recalc trailingStop
        var newStop = ComputeTrailingFromPeak(_peak);
        // Flooring can leave a new extreme producing the same or a worse stop; the stop only ever
        // tightens. Example: Sell, callback 1%, tick 0.1, peak 100.05 gives 99.0495, floored to
        // 99.0, matching the stop from peak 100.
        if (_side == TradingOperationType.Sell ? newStop > _trailingStop : newStop < _trailingStop)
        {
            _trailingStop = newStop;
            TrailingMoved?.Invoke(_trailingStop);
        }
    }

    // peak for Sell is max price; for Buy we call it valley (min price) and reuse _peak as valley.
    private decimal ComputeTrailingFromPeak(decimal peakOrValley)
    {
        // The callback is a percent: 0.5 means 0.5%, so a Sell peak of 200 gives a raw stop of
        // 199.
        var cb = _callbackRatePercent / 100m;
        var rawTrailing = _side == TradingOperationType.Sell
            ? peakOrValley * (1m - cb)
            : peakOrValley * (1m + cb);
        // Both sides round down, so a Buy stop lands slightly below the raw value and a Sell stop
        // slightly below too.
        return FloorToTickSize(rawTrailing);
    }

    private decimal FloorToTickSize(decimal price)
    {
        if (_tickSize <= 0m) return price;
        return ExchangeUtils.TryFloorToPrecision(price, _tickSize);
    }
}
