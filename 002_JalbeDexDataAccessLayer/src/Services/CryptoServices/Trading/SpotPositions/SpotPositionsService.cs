/*
 * Tracks spot holdings per currency pair across several exchanges, first loaded by a per-exchange
 * subservice and then adjusted as orders fill. Inject loads the positions for one API key's
 * exchange, Clear drops that exchange's pairs, and AlterSpotPositionIfNeeded applies a fill that
 * opens, grows, shrinks, closes or flips a position. All three take a per-exchange semaphore and
 * share two stores: spotPositions, which holds every tracked pair, and the shared _positions
 * collection, which only receives positions whose notional exceeds 5. PriceUpdater is started when
 * a pair enters spotPositions and stopped when it leaves.
 */
using System.Collections.Concurrent;
using System.Collections.Frozen;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SpotPositions.SubServices;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SpotPositions;

public class SpotPositionsService
{
    /// <summary>
    /// Maps each exchange to the subservice that loads its spot balances; an exchange missing from
    /// this map makes Inject throw KeyNotFoundException.
    /// </summary>
    private readonly FrozenDictionary<CommonExchangeType, SpotPositionsSubServiceBase> spotPositionsInjector;

    private readonly PriceUpdater priceUpdater;
    /// <summary>
    /// Shared collection taken from TradingInformationContainer; only positions above the notional
    /// filter are added to it or updated in it.
    /// </summary>
    private readonly TradingCollection<Position> _positions;
    private readonly Lazy<TradeSubServiceOperationsHelper> tradeSubServiceOperationsHelperLazy;

    /// <summary>
    /// Every tracked spot position, including ones below the notional filter, so later fills keep
    /// adding to a small holding until it crosses the threshold.
    /// </summary>
    private readonly ConcurrentDictionary<CurrencyPair, Position> spotPositions = new();
    private readonly Dictionary<CommonExchangeType, SemaphoreSlim> _exchangeLocks;
    /// <summary>
    /// Threshold on |quantity × entry price|; a position at exactly 5 counts as too small.
    /// </summary>
    private const int notionalPositionFilter = 5;

    public SpotPositionsService(
        BinanceSpotPositionsSubService binanceSpotPositionsSubService,
        BybitSpotPositionsSubService bybitSpotPositionsSubService,
        OkxSpotPositionsSubService okxSpotPositionsSubService,
        KucoinSpotPositionsSubService kucoinSpotPositionsSubService,
        GateSpotPositionsSubService gateSpotPositionsSubService,
        BitgetSpotPositionsSubService bitgetSpotPositionsSubService,
        MexcSpotPositionsSubService mexcSpotPositionsSubService,
        AsterSpotPositionsSubService asterSpotPositionsSubService,
        HyperLiquidSpotPositionsSubService hyperLiquidSpotPositionsSubService,
        LighterSpotPositionsSubService lighterSpotPositionsSubService,
        BlofinSpotPositionsSubService blofinSpotPositionsSubService,
        PriceUpdater priceUpdater,
        Lazy<TradeSubServiceOperationsHelper> tradeSubServiceOperationsHelperLazy,
        TradingInformationContainer tradingInformationContainer)
    {
        // Frozen after construction because the exchange-to-subservice mapping never changes.
        spotPositionsInjector = new Dictionary<CommonExchangeType, SpotPositionsSubServiceBase>
        {
            [CommonExchangeType.Binance] = binanceSpotPositionsSubService,
            [CommonExchangeType.Bybit] = bybitSpotPositionsSubService,
            [CommonExchangeType.OKX] = okxSpotPositionsSubService,
            [CommonExchangeType.Kucoin] = kucoinSpotPositionsSubService,
            [CommonExchangeType.Gate] = gateSpotPositionsSubService,
            [CommonExchangeType.Bitget] = bitgetSpotPositionsSubService,
            [CommonExchangeType.Mexc] = mexcSpotPositionsSubService,
            [CommonExchangeType.Aster] = asterSpotPositionsSubService,
            [CommonExchangeType.HyperLiquid] = hyperLiquidSpotPositionsSubService,
            [CommonExchangeType.Lighter] = lighterSpotPositionsSubService,
            [CommonExchangeType.Blofin] = blofinSpotPositionsSubService
        }.ToFrozenDictionary();

        this.priceUpdater = priceUpdater;
        this.tradeSubServiceOperationsHelperLazy = tradeSubServiceOperationsHelperLazy;

        // Only the second element of the container's deconstruction is used.
        var (_, positions, _, _, _) = tradingInformationContainer;
        _positions = positions;

        // One semaphore of count 1 per enum value, so operations on the same exchange run one at a
        // time while different exchanges proceed in parallel.
        _exchangeLocks = Enum.GetValues<CommonExchangeType>()
            .Select(e => new KeyValuePair<CommonExchangeType, SemaphoreSlim>(e, new SemaphoreSlim(1)))
            .ToDictionary();
    }

    /// <summary>
    /// Resolved on first access rather than at construction.
    /// </summary>
    private TradeSubServiceOperationsHelper tradeSubServiceOperationsHelper => tradeSubServiceOperationsHelperLazy.Value;
    public async Task Inject(ApiKeyConfigurationModel apiKey, CancellationToken ct = default)
    {
        await _exchangeLocks[apiKey.ExchangeType].WaitAsync(ct);
        try
        {
            // The subservice returns positions keyed by currency pair.
            var result = await spotPositionsInjector[apiKey.ExchangeType].Inject(apiKey, ct);

            // Price updates start for every returned pair, including pairs below the notional
            // filter.
            priceUpdater.BeginUpdatingAsync(result.Keys.ToList());

            foreach (var (key, value) in result)
            {
                // Small balances are still stored below, but they are not published or registered
                // for fill sounds.
                if (Math.Abs(value.Quantity * value.EntryPrice) > notionalPositionFilter)
                {
                    _positions.AddItem(value);
                    _positions.UpdateItem(value);

                    tradeSubServiceOperationsHelper.RegisterPositionForFillSound(value);
                }

                spotPositions[key] = value;
            }
        }
        finally
        {
            _exchangeLocks[apiKey.ExchangeType].Release();
        }
    }

    public async Task Clear(ApiKeyConfigurationModel apiKey, CancellationToken ct = default)
    {
        await _exchangeLocks[apiKey.ExchangeType].WaitAsync(ct);
        try
        {
            // Only this exchange's pairs are dropped; entries already in _positions are left
            // there.
            var positionsList = spotPositions.Keys.Where(p => p.ExchangeType == apiKey.ExchangeType).ToList();

            priceUpdater.StopUpdatingAsync(positionsList);

            foreach (var position in positionsList)
            {
                spotPositions.TryRemove(position, out _);
            }
        }
        finally
        {
            _exchangeLocks[apiKey.ExchangeType].Release();
        }
    }

    public void AlterSpotPositionIfNeeded(CurrencyPair currencyPair, Order order, ExchangeEnvironment? exchangeEnvironment = null)
    {
        // A fully specified order is passed through with its price, quantity, fee and fill data.
        AlterSpotPositionIfNeeded(currencyPair, order.Price, order.Quantity, order.FeeAsset, order.Fee, order.Side, order.QuantityFilled, exchangeEnvironment);
    }
    public void AlterSpotPositionIfNeeded(CurrencyPair currencyPair, decimal priceInit, decimal quantityInit, string feeAssetInit, decimal feeInit, TradingOperationType sideInit, decimal quantityFilled, ExchangeEnvironment? exchangeEnvironment = null)
    {
        // Futures are skipped because this service only tracks spot holdings.
        if (currencyPair.MarketType == MarketType.Futures) return;

        try
        {
            _exchangeLocks[currencyPair.ExchangeType].Wait();

            // Converts the fee into base-asset units by dividing by the price; for example, a fee
            // that CalculateAbsFee returns as 0.5 at price 100 gives 0.005.
            var spot = tradeSubServiceOperationsHelper.CalculateAbsFee(currencyPair, priceInit, feeAssetInit, feeInit) / priceInit;
            // Uses the ordered quantity, falling back to the filled quantity when that is zero,
            // and deducts the fee; with quantity 2 and a fee of 0.005, q is 1.995.
            var q = Math.Abs(quantityInit != decimal.Zero ? quantityInit : quantityFilled) - spot;

            CommonPositionSide side = sideInit == TradingOperationType.Buy ? CommonPositionSide.Long : CommonPositionSide.Short;

            var sign = side == CommonPositionSide.Long ? 1 : -1;
            // With no quantity at all, q becomes -|fee| × sign, so sign × q is -|fee| for both
            // buys and sells and the fill only removes the fee from the holding.
            if (quantityInit == decimal.Zero && quantityFilled == decimal.Zero) q = -Math.Abs(q) * sign;

            if (!spotPositions.TryGetValue(currencyPair, out var existing))
            {
                // A new pair is opened with signed quantity sign × q at the fill price.
                Position position = new(currencyPair, sign * q, priceInit, decimal.Zero, decimal.Zero, CommonMarginType.Cross, currencyPair.Leverage, side, decimal.Zero, null);

                // The flag passed to AddFill is true when the position's real side equals the
                // inverse mapping of the order side.
                position.AddFill(position.RealPositionSide == TradeMapper.MapCommonInverse(sideInit), priceInit, quantityInit, feeInit, exchangeEnvironment);

                // Positions that pass the filter are published, and the pair's history is cleared
                // first, which also signals an opened position.
                if (Math.Abs(position.Quantity * position.EntryPrice) > notionalPositionFilter)
                {
                    tradeSubServiceOperationsHelper.ClearPositionsHistory(currencyPair);
                    _positions.AddItem(position);
                    _positions.UpdateItem(position);

                    tradeSubServiceOperationsHelper.RegisterPositionForFillSound(position);
                    tradeSubServiceOperationsHelper.NotifyPositionOpenedSound();
                }

                // The pair is stored and priced even when it is too small to publish.
                spotPositions[currencyPair] = position;
                priceUpdater.BeginUpdatingAsync(currencyPair);
                return;
            }

            var isContained = _positions.Contains(existing);
            var oppositeSide = existing.Side != side;

            // A position flips when an opposite fill exceeds the holding; for example, long 3 and
            // a sell with q = 5 gives 3 + (-1 × 5) = -2, a new Short position at the fill price.
            if (oppositeSide && q > Math.Abs(existing.Quantity))
            {
                if (isContained)
                    tradeSubServiceOperationsHelper.TryRemovePosition(existing, currencyPair, exchangeEnvironment);

                Position position = new(currencyPair, existing.Quantity + sign * q, priceInit, decimal.Zero, decimal.Zero, CommonMarginType.Cross,
                    currencyPair.Leverage, side, decimal.Zero, null);

                position.AddFill(position.RealPositionSide == TradeMapper.MapCommonInverse(sideInit), priceInit, quantityInit, feeInit, exchangeEnvironment);

                // This check measures the new quantity against the previous position's entry
                // price.
                if (Math.Abs(position.Quantity * existing.EntryPrice) > notionalPositionFilter)
                {
                    tradeSubServiceOperationsHelper.ClearPositionsHistory(currencyPair);
                    _positions.AddItem(position);
                    _positions.UpdateItem(position);

                    tradeSubServiceOperationsHelper.RegisterPositionForFillSound(position);
                    tradeSubServiceOperationsHelper.NotifyPositionOpenedSound();
                }

                spotPositions[currencyPair] = position;
                priceUpdater.BeginUpdatingAsync(currencyPair);
                return;
            }

            // An opposite fill equal to the holding closes it: the fill is recorded, and the pair
            // is unpublished, untracked and no longer priced.
            if (oppositeSide && q == Math.Abs(existing.Quantity))
            {
                existing.AddFill(existing.RealPositionSide == TradeMapper.MapCommonInverse(sideInit), priceInit, quantityInit, feeInit, exchangeEnvironment);

                if (isContained)
                    tradeSubServiceOperationsHelper.TryRemovePosition(existing, currencyPair, exchangeEnvironment);

                spotPositions.TryRemove(currencyPair, out _);
                priceUpdater.StopUpdatingAsync(currencyPair);
                return;
            }

            // Remaining cases are same-side additions or partial reductions; for example, long 3
            // and a sell with q = 1 leaves 2.
            existing.AddFill(existing.RealPositionSide == TradeMapper.MapCommonInverse(sideInit), priceInit, quantityInit, feeInit, exchangeEnvironment);

            existing.Quantity += sign * q;

            if (Math.Abs(existing.Quantity * existing.EntryPrice) > notionalPositionFilter)
            {
                // Already published positions are only updated; ones crossing the threshold for
                // the first time are published as newly opened.
                if (isContained)
                {
                    _positions.UpdateItem(existing);
                }
                else
                {
                    tradeSubServiceOperationsHelper.ClearPositionsHistory(currencyPair);
                    _positions.AddItem(existing);
                    _positions.UpdateItem(existing);

                    tradeSubServiceOperationsHelper.RegisterPositionForFillSound(existing);
                    tradeSubServiceOperationsHelper.NotifyPositionOpenedSound();
                }
            }
            else
            {
                // When a published position falls to the filter or below, a copy stays in
                // spotPositions while the original instance is removed from the shared collection;
                // an unpublished small position is simply kept as it is.
                if (isContained)
                {
                    var updated = new Position(existing);
                    spotPositions[currencyPair] = updated;
                    tradeSubServiceOperationsHelper.TryRemovePosition(existing, currencyPair, exchangeEnvironment);
                }
            }
        }
        finally
        {
            _exchangeLocks[currencyPair.ExchangeType].Release();
        }
    }
}
