/*
 * Fills the service's shared Assets, Orders and Positions collections from the Binance client:
 * spot balances, open spot and USD-futures orders, and open USD-futures positions. Each loader
 * that calls the API passes the response to ExchangeException.ThrowIfNotSuccess before reading its
 * data. Raw symbols are then matched to the known Binance currency pairs from ExchangeInfoService,
 * with a Spot or Perpetual asset type, to build the model objects. Loading positions also starts a
 * price updater for each pair that holds one.
 */
using Binance.Net.Objects.Models.Futures;
using Binance.Net.Objects.Models.Spot;
using JalbeDex.ApplicationCore.Exceptions;
using JalbeDex.ApplicationCore.Interfaces.CryptoServices.Trading.SubServices.BinanceSub;
using JalbeDex.ApplicationCore.Interfaces.CryptoServices.Trading.SubServices.Common;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.UpdaterServices;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.BinanceSub;

public sealed partial class BinanceTradeSubService : TradeSubServiceBase
{
    private async Task LoadSpotAssets(BinanceAccountInfo accountInfo)
    {
        // Balances are rounded to 7 decimals before the check, so a total of 0.00000004 becomes 0
        // and is skipped. ToDictionary throws if two balances give the same asset key.
        foreach (var (key, value) in accountInfo.Balances.Where(b => decimal.Round(b.Total, 7) > 0)
                     .ToDictionary(
                         balance => new AssetKey(
                             AssetType.Spot,
                             new CurrencyPair(balance.Asset, CommonExchangeType.Binance, AssetType.Spot)),
                         balance => new Asset(
                             new CurrencyPair(balance.Asset, CommonExchangeType.Binance, AssetType.Spot),
                             AssetType.Spot,
                             balance.Total,
                             balance.Free,
                             balance.Locked)))
            Assets.Add(key, value);
    }

    private async Task LoadSpotOrders()
    {
        var symbols = ExchangeInfoService.GetAllCurrencyPairs(CommonExchangeType.Binance);
        // All open spot orders are fetched in one call, with no symbol filter.
        var spotResponse = await Client.SpotApi.Trading.GetOpenOrdersAsync();
        ExchangeException.ThrowIfNotSuccess(spotResponse);
        // First throws InvalidOperationException when an order's symbol has no matching known
        // pair, so one unlisted symbol stops the whole load. Orders are grouped per pair, and each
        // group is wrapped in its own collection before being appended to Orders.
        foreach (var order in spotResponse.Data.GroupBy(o => symbols.First(s =>
                         s.Equals(new CurrencyPair(o.Symbol, CommonExchangeType.Binance, AssetType.Spot))))
                     .ToDictionary(g => g.Key,
                            g => new EnhancedObservableCollection<Order>(g.Select(o => new Order(
                                    g.Key,
                                    o.CreateTime,
                                    o.Quantity)))))
            Orders.AddRange(order.Value);
    }

    private async Task LoadUsdtOrders()
    {
        var symbols = ExchangeInfoService.GetAllCurrencyPairs(CommonExchangeType.Binance);
        var usdtResponse = await Client.UsdFuturesApi.Trading.GetOpenOrdersAsync();
        ExchangeException.ThrowIfNotSuccess(usdtResponse);
        // Same matching as the spot loader, but the pair is built as Perpetual, so a symbol known
        // only as a spot pair throws here.
        foreach (var order in usdtResponse.Data.GroupBy(o => symbols.First(s =>
                         s.Equals(new CurrencyPair(o.Symbol, CommonExchangeType.Binance, AssetType.Perpetual))))
                     .ToDictionary(g => g.Key,
                            g => new EnhancedObservableCollection<Order>(g.Select(o => new Order(
                                    g.Key,
                                    o.CreateTime,
                                    o.Quantity)))))
            Orders.AddRange(order.Value);
    }

    protected override async Task LoadPositions()
    {
        var symbols = ExchangeInfoService.GetAllCurrencyPairs(CommonExchangeType.Binance);
        var response = await Client.UsdFuturesApi.Account.GetPositionInformationAsync();
        ExchangeException.ThrowIfNotSuccess(response);
        // Quantity is compared with != rather than >, so short positions with negative quantities
        // are kept. Only amounts that round to zero at 7 decimals are dropped.
        var positions = response.Data.Where(p => decimal.Round(p.Quantity, 7) != 0);
        // WhenAll is given a single task, so index 0 is that task's dictionary of pair to
        // positions.
        foreach (var (key, value) in (await Task.WhenAll(GetPositionsAsync(positions, symbols)))[0])
        {
            Positions.AddRange(value);
            // The update task is discarded without awaiting, so loading does not wait for it.
            _ = PriceUpdater.BeginUpdatingAsync(key);
        }
    }

    /// <summary>
    /// Binance's position side maps Both to Both and Long to Long; every other value becomes Short.
    /// The zero and false arguments are fixed values, and nothing is read from the position for
    /// them.
    /// </summary>
    private async Task<Dictionary<CurrencyPair, EnhancedObservableCollection<Position>>> GetPositionsAsync(
        IEnumerable<BinancePositionDetailsUsdt> positions, IReadOnlyCollection<CurrencyPair> symbols) =>
        positions.GroupBy(p => symbols.First(s =>
                s.Equals(new CurrencyPair(p.Symbol, CommonExchangeType.Binance, AssetType.Perpetual))))
            .ToDictionary(g => g.Key, g => new EnhancedObservableCollection<Position>(g.Select(p => new Position(
                new Order(g.Key,
                    p.UpdateTime,
                    p.InitialMargin,
                    p.EntryPrice,
                    p.LiquidationPrice,
                    p.Leverage,
                    p.IsolatedMargin,
                    0,
                    0,
                    false,
                    0,
                    false,
                    p.UnrealizedPnl),
                p.PositionSide == Binance.Net.Enums.PositionSide.Both ? PositionSide.Both :
                    p.PositionSide == Binance.Net.Enums.PositionSide.Long ? PositionSide.Long : PositionSide.Short))));
}
