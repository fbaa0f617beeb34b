/*
 * Builds spot positions for one exchange from wallet balances held in a shared asset collection.
 * The constructor unpacks a TradingInformationContainer into orders, positions, assets, pending
 * orders and a cumulative asset, which derived classes reach through protected properties. Derived
 * classes supply Inject and ReconstructSpotPositionAsync. InjectSpotPositions filters assets by
 * exchange and account type and maps each one to a tradable spot pair quoted in one of the
 * priority quote assets. It then asks the derived reconstruction for an amount and prices and
 * turns the result into a Position.
 */
using System.Collections.Concurrent;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SpotPositions.SubServices;

public abstract class SpotPositionsSubServiceBase
{
    #region Assets, fields
    protected readonly CommonExchangeType ExchangeType;
    protected readonly ExchangeInfoService ExchangeInfoService;
    protected readonly ECC ECC;
    /// <summary>
    /// Static, so every sub-service instance shares the same set of quote assets to try.
    /// </summary>
    protected static readonly HashSet<string> PriorityQuoteAssets = new()
    {
        "USDT", "USDC", "USDG"
    };
    
    private readonly TradingCollection<Order> _orders;
    protected TradingCollection<Order> Orders => _orders;
    
    private readonly TradingCollection<Position> _positions;
    protected TradingCollection<Position> Positions => _positions;
    
    private readonly AssetCollection _assets;
    protected AssetCollection Assets => _assets;
    
    private readonly ConcurrentDictionary<CurrencyPair, EnhancedObservableCollection<Order>> _pendingOrders;
    protected ConcurrentDictionary<CurrencyPair, EnhancedObservableCollection<Order>> PendingOrders => _pendingOrders;
    
    private readonly CumulativeAsset _cumulativeAsset;
    protected CumulativeAsset CumulativeAsset => _cumulativeAsset;
    #endregion
    
    protected SpotPositionsSubServiceBase(
        CommonExchangeType exchangeType,
        ExchangeInfoService exchangeInfoService,
        TradingInformationContainer tradingInformationContainer,
        ECC ecc)
    {
        // Tuple deconstruction of the container; the ConcurrentDictionary of pending orders is a
        // reference type, so this class works on the same dictionary the container holds.
        var (orders, positions, assets, pendingOrders, cumulativeAsset) = tradingInformationContainer;
        _orders = orders;
        _positions = positions;
        _assets = assets;
        _pendingOrders = pendingOrders;
        _cumulativeAsset = cumulativeAsset;
        ExchangeType = exchangeType;
        ExchangeInfoService = exchangeInfoService;
        ECC = ecc;
    }
    
    /// <summary>
    /// Protected, so derived classes can use it; it is a mutable holder of a timestamp, a price and
    /// a volume.
    /// </summary>
    protected class Lot
    {
        public DateTime Timestamp;
        public decimal Price;
        public decimal Volume;

        public Lot() { }

        public Lot(DateTime timestamp, decimal price, decimal volume)
        {
            Timestamp = timestamp;
            Price = price;
            Volume = volume;
        }
    }
    
    //// Utils
    /// <summary>
    /// Fast method to get a quote asset pair by providing a base asset name,
    /// It returns a currency pair using the priority quote asset.
    /// </summary>
    /// <param name="baseAsset"></param>
    /// <returns></returns>
    protected CurrencyPair? GetPrioritizedCurrencyPair(string baseAsset)
    {
        foreach (var quoteAsset in PriorityQuoteAssets)
        {
            // GetAllCurrencyPairs is queried again for each quote asset. A pair matches only when
            // its base asset equals baseAsset under Str.Equals, its market is Spot, its status is
            // Trading and its quote equals the current quote asset.
            var matchingCurrencyPair = ExchangeInfoService
                .GetAllCurrencyPairs(ExchangeType)
                .FirstOrDefault(cp =>
                   Str.Equals(cp.BaseAsset, baseAsset) &&
                   cp.MarketType == MarketType.Spot &&
                   cp.Status is CommonSymbolStatus.Trading &&
                   Str.Equals(cp.QuoteAsset, quoteAsset));
            
            if (matchingCurrencyPair is not null)
            {
                return matchingCurrencyPair;
            }
        }

        // Null means no trading spot pair exists against any priority quote, and
        // InjectSpotPositions then skips that asset.
        return null;
    }
    
    /// <summary>
    /// Reconstruct position size and entry price from order history of the exchange. (Spot-only)
    /// </summary>
    /// <param name="baseAsset"> Asset balance </param>
    /// <param name="maxBaseAmountToReconstruct"> Maximum amount to be reconstructed </param>
    /// <param name="ct"></param>
    /// <returns> 
    ///     Tuple of:
    ///     - Amount to be reconstructed
    ///     - Average entry price 
    ///     - Latest matching order price
    /// </returns>
    protected abstract Task<(decimal amountToReconstruct, decimal averageEntryPrice, decimal latestMatchingOrderPrice)>
        ReconstructSpotPositionAsync(string baseAsset, decimal? maxBaseAmountToReconstruct, CancellationToken ct);
    
    
    //// Methods
    public abstract Task<IReadOnlyDictionary<CurrencyPair, Position>> Inject(
        ApiKeyConfigurationModel apiKeyConfigurationModel,
        CancellationToken ct);
    
    /// <summary>
    /// Injects caculated spot positions from provided assets
    /// </summary>
    /// <param name="neededAccountTypes"></param>
    /// <param name="ct"></param>
    protected async Task<IReadOnlyDictionary<CurrencyPair, Position>> InjectSpotPositions(
        HashSet<CommonAccountType> neededAccountTypes,
        CancellationToken ct)
    {
        // Concurrent because each asset is processed in its own Task.Run and all of them write
        // here in parallel.
        var _spotPositions = new ConcurrentDictionary<CurrencyPair, Position>();
        
        // ToList runs inside the LinqWithReadLock callback, so the tasks enumerate a materialised
        // list rather than the live asset collection.
        var tasks = Assets
            .LinqWithReadLock(assets => assets
                .Where(a =>
                    a.ExchangeType == ExchangeType &&
                    neededAccountTypes.Contains(a.AccountType)
                ).ToList())
            .Select(asset => Task.Run(async () =>
            {
                var currencyPair = GetPrioritizedCurrencyPair(asset.AssetName);
                if (currencyPair is null)
                    return;

                // The asset's wallet balance is passed as the maximum amount, limiting
                // reconstruction to what is actually held.
                var (amountToReconstruct, averageEntryPrice, latestMatchingOrderPrice)
                    = await ReconstructSpotPositionAsync(
                        asset.AssetName, asset.WalletBalance, ct);

                // Zero or negative reconstructed amounts, and pairs with no symbol, produce no
                // position.
                if (amountToReconstruct <= 0 || string.IsNullOrEmpty(currencyPair.Symbol))
                    return;

                var side = CommonPositionSide.Both;
                // Example: amount 2.5, average entry 100.456, latest order price 110 and price
                // precision 2 give an entry price of 100.46 and an unrealized PnL of (110 −
                // 100.456) × 2.5 = 23.86. The unrounded average is used for the PnL.
                var position = new Position(
                    currencyPair,
                    quantity: ExchangeUtils.TryFloorToPrecision(1 * amountToReconstruct,
                        currencyPair.LotQuantityPrecision),
                    entryPrice: Math.Round(averageEntryPrice, currencyPair.PricePrecision),
                    liquidationPrice: 0,
                    unrealizedPnl: (latestMatchingOrderPrice - averageEntryPrice) * amountToReconstruct,
                    marginType: CommonMarginType.Cross,
                    leverage: currencyPair.Leverage,
                    side: side,
                    realizedPnl: 0,
                    breakevenPrice: null,
                    exchangeEnvironment: null);
                    
                // If two assets, for example the same coin under two account types, resolve to the
                // same pair, the task that writes last replaces the earlier position.
                _spotPositions[currencyPair] = position;
            }, ct));

        // If any task throws or is cancelled, awaiting WhenAll rethrows, and no dictionary is
        // returned.
        await Task.WhenAll(tasks);
        return _spotPositions;
    }
}
