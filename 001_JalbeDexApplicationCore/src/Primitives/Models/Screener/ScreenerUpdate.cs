/*
 * Holds one screener density record: a price level for a currency pair, its volume, its side and
 * its timing metrics. The constructor sets every value and builds an init-only ScreenerKey from
 * the pair and the initial price. ScreenerDensityMerger reads these records and creates merged
 * ones through the same constructor, then overwrites the price bounds.
 */
namespace JalbeDex.ApplicationCore.Primitives.Models.Screener;

using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Records;

/// <summary>
/// Screener update.
/// </summary>
public class ScreenerUpdate
{
    private CurrencyPair currencyPair;
    /// <summary>
    /// The key can be set only in the constructor or an object initializer. Later changes to
    /// CurrencyPair or PriceLevel do not update it, so it stays tied to the values given at
    /// construction.
    /// </summary>
    private readonly ScreenerKey screenerKey;
    private decimal priceLevel;
    private decimal priceLevelLow;
    private decimal priceLevelHigh;
    private decimal priceLevelVolume;
    private decimal baseVolume;
    private decimal distanceFromSpread;
    private decimal volatility;
    private decimal delta;
    private decimal deltaTime;
    private decimal percentageDelta;
    private int densityErosionTime;
    private DateTime foundTimestamp;
    private bool isBuyer;

    public CurrencyPair CurrencyPair
    {
        get => currencyPair;
        set => currencyPair = value;
    }

    public ScreenerKey ScreenerKey
    {
        get => screenerKey;
        init => screenerKey = value;
    }

    public decimal PriceLevel
    {
        get => priceLevel;
        set => priceLevel = value;
    }

    /// <summary>
    /// Нижняя граница ценового диапазона, по которому агрегирован этот summary.
    /// Равна <see cref="PriceLevel"/> при отсутствии агрегации по диапазону
    /// (&lt; 2 записей в диапазоне).
    /// </summary>
    public decimal PriceLevelLow
    {
        // Seeded from the constructor's price. ScreenerDensityMerger overwrites it with the
        // minimum of a merged run.
        get => priceLevelLow;
        set => priceLevelLow = value;
    }

    /// <summary>
    /// Верхняя граница ценового диапазона, по которому агрегирован этот summary.
    /// Равна <see cref="PriceLevel"/> при отсутствии агрегации по диапазону
    /// (&lt; 2 записей в диапазоне).
    /// </summary>
    public decimal PriceLevelHigh
    {
        // Seeded from the constructor's price. ScreenerDensityMerger overwrites it with the
        // maximum of a merged run and later uses it as the gap reference.
        get => priceLevelHigh;
        set => priceLevelHigh = value;
    }

    public decimal PriceLevelVolume
    {
        get => priceLevelVolume;
        set => priceLevelVolume = value;
    }

    public decimal BaseVolume
    {
        get => baseVolume;
        set => baseVolume = value;
    }

    public decimal DistanceFromSpread
    {
        get => distanceFromSpread;
        set => distanceFromSpread = value;
    }

    public decimal Volatility
    {
        get => volatility;
        set => volatility = value;
    }

    public decimal Delta
    {
        get => delta;
        set => delta = value;
    }

    public decimal DeltaTime
    {
        get => deltaTime;
        set => deltaTime = value;
    }

    /// <summary>
    /// Stored as passed in and not recomputed when Delta or PriceLevelVolume change.
    /// ScreenerDensityMerger sets it to Delta divided by PriceLevelVolume, times 100, or to zero
    /// for zero volume.
    /// </summary>
    public decimal PercentageDelta
    {
        get => percentageDelta;
        set => percentageDelta = value;
    }

    /// <summary>
    /// Unlike DeltaTime, this is an integer, so merged values keep whole units.
    /// </summary>
    public int DensityErosionTime
    {
        get => densityErosionTime;
        set => densityErosionTime = value;
    }

    public DateTime FoundTimestamp
    {
        get => foundTimestamp;
        set => foundTimestamp = value;
    }

    public bool IsBuyer
    {
        get => isBuyer;
        set => isBuyer = value;
    }

    public ScreenerUpdate(CurrencyPair currencyPair,
                          decimal priceLevel,
                          decimal priceLevelVolume,
                          decimal baseVolume,
                          decimal distanceFromSpread,
                          DateTime foundTimestamp,
                          bool isBuyer,
                          decimal volatility,
                          decimal delta,
                          decimal deltaTime,
                          int densityErosionTime,
                          decimal percentageDelta)
    {
        CurrencyPair = currencyPair;
        // The key is built from the priceLevel argument before any property can be changed, so it
        // matches the initial PriceLevel.
        ScreenerKey = new ScreenerKey(currencyPair, priceLevel);
        PriceLevel = priceLevel;
        PriceLevelLow = priceLevel;
        PriceLevelHigh = priceLevel;
        PriceLevelVolume = priceLevelVolume;
        BaseVolume = baseVolume;
        DistanceFromSpread = distanceFromSpread;
        FoundTimestamp = foundTimestamp;
        IsBuyer = isBuyer;
        Volatility = volatility;
        Delta = delta;
        DeltaTime = deltaTime;
        DensityErosionTime = densityErosionTime;
        PercentageDelta = percentageDelta;
    }
}
