/*
 * Models one trading position on a currency pair with change notifications, and keeps a list of
 * trade fills from which it derives average entry, break-even price, realized PnL and closing
 * price. Fills enter through AddFill, and each addition replays every fill first in, first out,
 * matching closing fills against the oldest entries; spot positions then get a new EntryPrice and
 * futures positions a new BreakEvenPrice with fees folded in. RealPositionSide, resolved per
 * exchange from the sign of Quantity or from Side, decides long or short in each of these
 * calculations. Futures positions are seeded with one entry fill at construction.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Exceptions;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;

namespace JalbeDex.ApplicationCore.Primitives.Models.Trading;


public class Position : NotifyPropertyChangedBase, ICurrencyPairDependable
{
    private readonly CurrencyPair currencyPair;
    private CommonExchangeType exchangeType;
    private decimal quantity;
    private decimal entryPrice;
    private decimal liquidationPrice;
    private decimal unrealizedPnl;
    private CommonPositionSide side;
    private CommonMarginType marginType;
    private decimal marketPrice;
    private decimal leverage;
    private bool isClosed;
    private decimal closingPrice;
    private double closingTime;

    /// <summary>
    /// Holds every fill added through AddFill, with quantities stored as absolute values; the
    /// direction is carried only by the IsClosing flag.
    /// </summary>
    private readonly List<TradeFill> fills = [];

    public Position(CurrencyPair currencyPair, decimal quantity, decimal entryPrice, decimal liquidationPrice, decimal unrealizedPnl, CommonMarginType marginType, decimal leverage, CommonPositionSide side, decimal realizedPnl, decimal? breakevenPrice, decimal marketPrice = 0, decimal? totalFeesInQuoteAsset = null, ExchangeEnvironment? exchangeEnvironment = null)
    {
        CurrencyPair = currencyPair;
        // ExchangeType is taken from the pair and selects how RealPositionSide is resolved, so an
        // exchange outside that switch makes every side-dependent calculation throw.
        ExchangeType = currencyPair.ExchangeType;
        Quantity = quantity;
        EntryPrice = entryPrice;
        LiquidationPrice = liquidationPrice;
        UnrealizedPnl = unrealizedPnl;
        MarginType = marginType;
        Leverage = leverage;
        Side = side;
        RealizedPnl = realizedPnl;
        BreakEvenPrice = breakevenPrice;
        // A market price of zero means none was supplied, and the entry price is used instead.
        MarketPrice = marketPrice == 0 ? EntryPrice : marketPrice;
        // The fees and the side inputs are set before the seed fill below, because the break-even
        // recalculation triggered by AddFill reads TotalFeesInQuoteAsset and RealPositionSide.
        TotalFeesInQuoteAsset = totalFeesInQuoteAsset;
        // Only futures positions get an opening entry fill, with zero fee, so that later fills
        // have an entry to be matched against.
        if (currencyPair.MarketType == MarketType.Futures)
            AddFill(false, entryPrice, quantity, 0, exchangeEnvironment);
    }

    public Position(Position position)
    {
        CurrencyPair = position.CurrencyPair;
        ExchangeType = position.ExchangeType;
        Quantity = position.Quantity;
        EntryPrice = position.EntryPrice;
        LiquidationPrice = position.LiquidationPrice;
        UnrealizedPnl = position.UnrealizedPnl;
        MarginType = position.MarginType;
        Leverage = position.Leverage;
        Side = position.Side;
        RealizedPnl = position.RealizedPnl;
        BreakEvenPrice = position.BreakEvenPrice;
        MarketPrice = position.MarketPrice;
        TotalFeesInQuoteAsset = position.TotalFeesInQuoteAsset;
        // The copy receives the same list instance, so a fill added to either position appears in
        // both.
        fills = position.fills;
    }

    public CurrencyPair CurrencyPair
    {
        get => currencyPair;
        init => currencyPair = value;
    }

    public CommonExchangeType ExchangeType
    {
        get => GetProperty(ref exchangeType);
        set => SetProperty(ref exchangeType, value);
    }

    public decimal Quantity
    {
        get => GetProperty(ref quantity);
        // MaximumQuantity is recomputed through ExchangeUtils from the previous maximum, the
        // quantity field and the incoming value.
        set => SetProperty(ref quantity, value, value =>
            MaximumQuantity = ExchangeUtils.GetNewMaximumQuantityForPosition(MaximumQuantity, this.quantity, value));
    }

    public decimal MaximumQuantity { get; private set; }

    public decimal EntryPrice
    {
        get => GetProperty(ref entryPrice);
        // The parameterless callback only announces BreakEvenPrice, because its getter falls back
        // to an estimate built from EntryPrice.
        set => SetProperty(ref entryPrice, value, OnEntryPriceChanged);
    }

    public decimal LiquidationPrice
    {
        get => GetProperty(ref liquidationPrice);
        set => SetProperty(ref liquidationPrice, value);
    }

    public decimal UnrealizedPnl
    {
        get => GetProperty(ref unrealizedPnl);
        set => SetProperty(ref unrealizedPnl, value);
    }

    public CommonPositionSide Side
    {
        get => GetProperty(ref side);
        set => SetProperty(ref side, value, OnSideChanged);
    }

    public CommonMarginType MarginType
    {
        get => GetProperty(ref marginType);
        set => SetProperty(ref marginType, value);
    }

    public decimal MarketPrice
    {
        get => GetProperty(ref marketPrice);
        set => SetProperty(ref marketPrice, value);
    }

    public decimal Leverage
    {
        get => GetProperty(ref leverage);
        set => SetProperty(ref leverage, value);
    }

    public bool IsClosed
    {
        get => GetProperty(ref isClosed);
        set => SetProperty(ref isClosed, value);
    }

    public decimal ClosingPrice
    {
        get => GetProperty(ref closingPrice);
        set => SetProperty(ref closingPrice, value);
    }

    public double ClosingTime
    {
        get => GetProperty(ref closingTime);
        set => SetProperty(ref closingTime, value);
    }

    /// <summary>
    /// This is the most important property for the position
    /// </summary>
    public RealPositionSide RealPositionSide => ExchangeType switch
    {
        CommonExchangeType.Binance => Quantity > 0 ? RealPositionSide.Long : RealPositionSide.Short,
        CommonExchangeType.Bybit => Side.MapCommon(),
        CommonExchangeType.OKX => Side == CommonPositionSide.Both
            ? Quantity > 0 ? RealPositionSide.Long : RealPositionSide.Short
            : Side.MapCommon(),
        CommonExchangeType.Kucoin => Quantity > 0 ? RealPositionSide.Long : RealPositionSide.Short,
        CommonExchangeType.Gate => Quantity > 0 ? RealPositionSide.Long : RealPositionSide.Short,
        CommonExchangeType.Bitget => Side.MapCommon(),
        CommonExchangeType.Mexc => Quantity > 0 ? RealPositionSide.Long : RealPositionSide.Short,
        CommonExchangeType.HyperLiquid => Quantity > 0 ? RealPositionSide.Long : RealPositionSide.Short,
        CommonExchangeType.Lighter => Side.MapCommon(),
        CommonExchangeType.Blofin => Side == CommonPositionSide.Both
            ? Quantity > 0 ? RealPositionSide.Long : RealPositionSide.Short
            : Side.MapCommon(),
        _ => throw new ExchangeFunctionalityNotAddedException($"RealPositionSide not implemented for {ExchangeType}")
    };

    public decimal RealizedPnl { get; set; }

    /// <summary>
    /// When set, this value replaces the summed fill fees in the futures break-even calculation.
    /// </summary>
    public decimal? TotalFeesInQuoteAsset { get; set; }

    public decimal? BreakEvenPrice
    {
        // With nothing stored, a long at entry 100 gives 100.05 and a short 99.95; either value is
        // then floored to the pair's TickSize.
        get => ExchangeUtils.TryFloorToPrecision(
            field ?? (RealPositionSide == RealPositionSide.Long
                ? EntryPrice * 1.0005m
                : EntryPrice * 0.9995m),
            CurrencyPair.TickSize);
        // Assigning null restores the estimate derived from EntryPrice.
        set => SetProperty(ref field, value);
    }

    public long? Id { get; set; }

    /// <summary>
    /// Example: a long with entry fill 2 at 100 and closing fill 1 at 110, fees 0.3 in total, gives
    /// average entry 100, exit 110, gross 10 and a result of 9.7.
    /// </summary>
    public decimal GetRealizedPnLFromFills()
    {
        var totalEntryValue = 0m;
        var totalEntryQty = 0m;
        var totalClosingValue = 0m;
        var totalClosingQty = 0m;
        var totalFee = 0m;

        foreach (var fill in fills)
        {
            totalFee += fill.Fee;
            if (fill.IsClosing)
            {
                totalClosingValue += fill.Price * fill.Quantity;
                totalClosingQty += fill.Quantity;
            }
            else
            {
                totalEntryValue += fill.Price * fill.Quantity;
                totalEntryQty += fill.Quantity;
            }
        }

        // With no closing fills nothing has been realized, so the result is only the negated sum
        // of fees.
        if (totalClosingQty == 0)
            return -totalFee;

        // With closing fills but no entry fills recorded, the position's entry price is used.
        var avgEntry = totalEntryQty > 0 ? totalEntryValue / totalEntryQty : EntryPrice;
        var avgExit = totalClosingValue / totalClosingQty;

        // This uses RealPositionSide, so positions where Side is Both are resolved by quantity.
        var grossPnl = RealPositionSide == RealPositionSide.Long
            ? (avgExit - avgEntry) * totalClosingQty
            : (avgEntry - avgExit) * totalClosingQty;

        return grossPnl - totalFee;
    }

    public void AddFill(Order order, ExchangeEnvironment? exchangeEnvironment = null)
    {
        // A fill counts as closing when order.Side.MapCommonInverse() equals the current
        // RealPositionSide; otherwise it is treated as an entry.
        var isClosing = RealPositionSide == order.Side.MapCommonInverse();
        AddFill(
            isClosing,
            order.Price,
            Math.Abs(order.Quantity),
            order.Fee,
            exchangeEnvironment);
    }

    public void AddFill(bool isClosing, decimal price, decimal quantity, decimal fee,
        ExchangeEnvironment? exchangeEnvironment = null)
    {
        fills.Add(new TradeFill(isClosing, price, Math.Abs(quantity), fee));
        // Spot fills update EntryPrice; all other market types update BreakEvenPrice.
        OnEntryPriceChanged(
            CurrencyPair.MarketType == MarketType.Spot,
            exchangeEnvironment);
    }

    public async Task TryFinalizeClosingPriceAsync(decimal currentMarketPrice)
    {
        // The current market price is published at once as a provisional closing price.
        ClosingPrice = Math.Round(currentMarketPrice, CurrencyPair.PricePrecision);
        // After the wait the fill list is read again, so closing fills added during those 500 ms
        // are included in the final price.
        await Task.Delay(TimeSpan.FromMilliseconds(500));
        if (fills.Count == 0)
            return;

        var totalQty = fills.Where(f => f.IsClosing).Sum(f => f.Quantity);
        var totalValue = fills.Where(f => f.IsClosing).Sum(f => f.Price * f.Quantity);

        // Example: closing fills 1 at 110 and 3 at 106 give (110 + 318) / 4 = 107; without closing
        // fills the market price stays.
        ClosingPrice = Math.Round(totalQty > 0 ? totalValue / totalQty : currentMarketPrice, CurrencyPair.PricePrecision);
    }

    /// <summary>
    /// Not very accurate, shows the lowest break even price, set the exchangeEnvironment parameter for more accurate breakeven price
    /// </summary>
    private void OnEntryPriceChanged(bool isSpot, ExchangeEnvironment? exchangeEnvironment)
    {
        // Futures positions on the exchanges listed in constantExchanges are left unchanged unless
        // an exchange environment is passed.
        if (!isSpot && constantExchanges.Contains(CurrencyPair.ExchangeType) && exchangeEnvironment == null)
            return;

        if (fills.Count == 0)
            return;

        // queue of entry fills: (qty, price)
        var openEntries = new Queue<(decimal qty, decimal price)>();
        var totalFee = 0m;

        foreach (var fill in fills)
        {
            // Spot calculations ignore fees; futures accumulate the fee of every fill, entry or
            // closing.
            totalFee += isSpot ? 0: fill.Fee;
            if (!fill.IsClosing)
            {
                openEntries.Enqueue((fill.Quantity, fill.Price));
                continue;
            }

            // Each closing fill consumes the oldest open entries first; closing quantity beyond
            // all open entries is dropped.
            var remaining = fill.Quantity;
            while (remaining > 0 && openEntries.Count > 0)
            {
                var (qty, price) = openEntries.Dequeue();
                if (qty <= remaining)
                {
                    remaining -= qty;
                }
                else
                {
                    // partial consume — put back the unfilled portion
                    openEntries.Enqueue((qty - remaining, price));
                    remaining = 0;
                }
            }
        }

        var remainingQty = openEntries.Sum(f => f.qty);
        // A fully closed position leaves the entry and break-even prices as they are.
        if (remainingQty <= 0)
            return;

        var totalNotional = openEntries.Sum(f => f.qty * f.price);

        // Fees raise the average for a long and lower it for a short; example: a long with 2 open
        // at 100 and fees 0.4 gives 200.4 / 2 = 100.2.
        if (!isSpot)
            totalNotional += RealPositionSide == RealPositionSide.Long
                ? Math.Abs(TotalFeesInQuoteAsset ?? totalFee)
                : -Math.Abs(TotalFeesInQuoteAsset ?? totalFee);

        decimal avgEntry;
        if (remainingQty > 0)
            avgEntry = totalNotional / remainingQty;
        else if (remainingQty < 0)
            avgEntry = EntryPrice > 0
                ? EntryPrice
                : CurrencyPair.MarketPrice;
        else
            return;

        if (isSpot)
        {
            // Setting EntryPrice also announces a BreakEvenPrice change through the property
            // callback.
            EntryPrice = Math.Round(avgEntry, CurrencyPair.PricePrecision);
            return;
        }

        // Continuing the example, 100.2 times 1.0005 is 100.2501 rounded to PricePrecision; the
        // getter then floors the stored value to TickSize.
        BreakEvenPrice = Math.Round(avgEntry * (RealPositionSide == RealPositionSide.Long ? 1.0005m : 0.9995m),
            CurrencyPair.PricePrecision);
    }

    /// <summary>
    /// Exchanges whose futures break-even is recalculated here only when an exchange environment is
    /// supplied.
    /// </summary>
    private static readonly IReadOnlySet<CommonExchangeType> constantExchanges =
        new HashSet<CommonExchangeType>([CommonExchangeType.Binance, CommonExchangeType.OKX, CommonExchangeType.Bitget]);

    private void OnEntryPriceChanged() =>
        OnPropertyChanged(nameof(BreakEvenPrice));

    private void OnSideChanged() =>
        OnPropertyChanged(nameof(Side));
}
