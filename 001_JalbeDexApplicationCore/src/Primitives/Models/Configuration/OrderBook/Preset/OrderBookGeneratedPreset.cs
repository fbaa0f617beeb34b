/*
 * Holds the values generated for one currency pair's order book preset: three base volume
 * statistics, their cached copies and the last price. The validated setters raise change
 * notifications. Setting LastPrice also marks LastPriceWasSetInGenerated through a callback passed
 * to SetProperty.
 */
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Utilities;

namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Preset;

public class OrderBookGeneratedPreset : NotifyPropertyChangedBase
{
    /// <summary>
    /// All three start at 1 so they hold a positive value before any assignment.
    /// </summary>
    private decimal _totalMedianValue = 1;
    private decimal _totalAverageValue = 1;
    private decimal _totalMaxValue = 1;

    public required CurrencyPairKey CurrencyPairKey { get; init; }

    public CurrencyPair? CurrencyPair { get => field; set => SetProperty(ref field, value); }

    /// <summary>
    /// Non-positive input is replaced by 1, not by 0; assigning 0 or -5 stores 1.
    /// </summary>
    public decimal BaseMedianValue { get => _totalMedianValue; set => SetProperty(ref _totalMedianValue, value > 0 ? value : 1); }
    public decimal BaseAverageValue { get => _totalAverageValue; set => SetProperty(ref _totalAverageValue, value > 0 ? value : 1); }
    public decimal BaseMaxValue { get => _totalMaxValue; set => SetProperty(ref _totalMaxValue, value > 0 ? value : 1); }

    /// <summary>
    /// These copies have no clamping and raise no notifications, unlike the Base values above them.
    /// </summary>
    public decimal CachedBaseMedianValue { get; set; }
    public decimal CachedBaseAverageValue { get; set; }
    public decimal CachedBaseMaxValue { get; set; }

    /// <summary>
    /// Null also fails the "&gt; 0" test, so assigning null or a non-positive price stores 1;
    /// LastPrice is only null before its first assignment.
    /// </summary>
    public decimal? LastPrice { get => field; set => SetProperty(ref field, value > 0 ? value : 1, () => LastPriceWasSetInGenerated = true); }

    /// <summary>
    /// Set once the generated preset has received a last price.
    /// </summary>
    public bool LastPriceWasSetInGenerated { get => field; set => SetProperty(ref field, value); }
    public bool IsInitialized { get; set; }
}
