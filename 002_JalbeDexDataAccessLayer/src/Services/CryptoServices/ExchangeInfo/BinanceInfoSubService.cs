/*
 * Loads Binance spot and USD-margined futures trading rules, turns them into CurrencyPair records,
 * and keeps futures symbol statuses current from a live stream. BuildInitializationTasks starts
 * the REST calls and the symbol-update subscription together and hands all of them to the base
 * class. MapSpot and MapFutures then convert whatever those calls return. Each later stream
 * message goes to OnSymbolUpdateReceived, which publishes a change to the status of the named
 * futures symbol only.
 */
using Binance.Net.Interfaces.Clients;
using Binance.Net.Objects.Models.Futures;
using Binance.Net.Objects.Models.Futures.Socket;
using Binance.Net.Objects.Models.Spot;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Sockets;
using JalbeDex.ApplicationCore.Exceptions;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Base;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo;

public sealed class BinanceInfoSubService
    : ExchangeInfoSubServiceBase<BinanceExchangeInfo, BinanceFuturesUsdtExchangeInfo>
{
    private readonly IBinanceRestClient _rest;
    private readonly IBinanceSocketClient _socket;
    /// <summary>
    /// Holds the futures symbol-update subscription, with SubscribeSymbolUpdateV2Async as the
    /// factory that opens it; it is started from BuildInitializationTasks rather than in the
    /// constructor.
    /// </summary>
    private readonly SubscriptionLifecycle _symbolUpdateV2;

    public override CommonExchangeType ExchangeType
        => CommonExchangeType.Binance;

    public override string AlternativeFeeAsset
        => Constants.Currency.Bnb;

    public override string MainStableCoin
        => Constants.Currency.Usdt;

    public BinanceInfoSubService(
        ExchangeAvailabilityService availability,
        ECC ecc,
        ILogger<BinanceInfoSubService> logger)
        : base(availability, logger)
    {
        (_rest, _socket) = ecc.Binance(ExchangeClientVariant.ExchangeInfo);

        _symbolUpdateV2 = new(
            SubscribeSymbolUpdateV2Async, null);
    }

    protected override ExchangeInfoInitializationTasks<BinanceExchangeInfo, BinanceFuturesUsdtExchangeInfo>
        BuildInitializationTasks(CancellationToken ct)
    {
        // The spot call is started here but not awaited, so it runs at the same time as the
        // futures call and the subscription start.
        var spotTask
            = _rest.SpotApi.ExchangeData.GetExchangeInfoAsync(ct: ct);

        // A list is used because the base type accepts several futures sources; Binance adds only
        // the USD-margined one, so the capacity is 1.
        var futuresTasks = new List<Task<WebCallResult<BinanceFuturesUsdtExchangeInfo>>>(1)
        {
            _rest.UsdFuturesApi.ExchangeData.GetExchangeInfoAsync(ct)
        };

        // The subscription start is returned with the REST tasks so that it begins during the same
        // initialization pass.
        var subscriptionTask = _symbolUpdateV2.StartAsync(true);
        return new(spotTask, futuresTasks, subscriptionTask);
    }

    /// <summary>
    /// Filters that are missing from a symbol become zero bounds. Quantity precision comes from the
    /// lot step when the step is positive; when the step is null or 0, the base asset precision is
    /// used instead. Tick size falls back to TradeUtilities.MinPrecision when the symbol has no
    /// price filter.
    /// </summary>
    protected override List<CurrencyPair> MapSpot(BinanceExchangeInfo data)
        => data.Symbols.Select(s => new CurrencyPair
        {
            Symbol = s.Name,
            BaseAsset = s.BaseAsset,
            QuoteAsset = s.QuoteAsset,
            ExchangeType = CommonExchangeType.Binance,
            MarketType = MarketType.Spot,
            Status = TradeMapper.ToCommon(s.Status),
            MinLotFilter = s.LotSizeFilter?.MinQuantity ?? 0m,
            MaxLotFilter = s.LotSizeFilter?.MaxQuantity ?? 0m,
            LotQuantityPrecision =
                s.LotSizeFilter?.StepSize is > 0 ? TradeUtilities.GetEffectiveDecimalPlaces(s.LotSizeFilter.StepSize)
                : s.BaseAssetPrecision,

            MarketMaxLotFilter = s.MarketLotSizeFilter?.MaxQuantity ?? 0m,
            MarketMinLotFilter = s.MarketLotSizeFilter?.MinQuantity ?? 0m,
            MinNotional = s.MinNotionalFilter?.MinNotional ?? 0m,
            TickSize = s.PriceFilter?.TickSize ?? TradeUtilities.MinPrecision,
            LotQuantityStep = s.LotSizeFilter?.StepSize
        }).ToList();

    /// <summary>
    /// Flattens the symbols of every futures response and keeps only Perpetual or Unknown contract
    /// types, so other contract types never become pairs. The filter fallbacks and precision rule
    /// are the same as for spot.
    /// </summary>
    protected override List<CurrencyPair> MapFutures(List<BinanceFuturesUsdtExchangeInfo> data)
        => data.SelectMany(f => f.Symbols)
            .Where(f => f.ContractType is Binance.Net.Enums.ContractType.Perpetual or Binance.Net.Enums.ContractType.Unknown)
            .Select(f => new CurrencyPair
            {
                Symbol = f.Name,
                BaseAsset = f.BaseAsset,
                QuoteAsset = f.QuoteAsset,
                ExchangeType = CommonExchangeType.Binance,
                MarketType = MarketType.Futures,
                Status = TradeMapper.ToCommon(f.Status),
                MinLotFilter = f.LotSizeFilter?.MinQuantity ?? 0m,
                MaxLotFilter = f.LotSizeFilter?.MaxQuantity ?? 0m,
                LotQuantityPrecision =
                    f.LotSizeFilter?.StepSize is > 0 ? TradeUtilities.GetEffectiveDecimalPlaces(f.LotSizeFilter.StepSize)
                    : f.BaseAssetPrecision,
                MarketMaxLotFilter = f.MarketLotSizeFilter?.MaxQuantity ?? 0m,
                MarketMinLotFilter = f.MarketLotSizeFilter?.MinQuantity ?? 0m,
                MinNotional = f.MinNotionalFilter?.MinNotional ?? 0m,
                TickSize = f.PriceFilter?.TickSize ?? TradeUtilities.MinPrecision,
                LotQuantityStep = f.LotSizeFilter?.StepSize
            }).ToList();

    /// <summary>
    /// ThrowIfNotSuccess stops a failed socket result from being wrapped, so a
    /// RenewableSubscription is built only from a successful call.
    /// </summary>
    private async Task<RenewableSubscription> SubscribeSymbolUpdateV2Async(CancellationToken ct)
    {
        var result = await _socket.UsdFuturesApi.ExchangeData
            .SubscribeToSymbolUpdatesAsync(OnSymbolUpdateReceived, ct);

        ExchangeException.ThrowIfNotSuccess(result);
        return new RenewableSubscription(result.Data);
    }

    /// <summary>
    /// Each message publishes a SymbolUpdate whose delegate changes only Status on the matching
    /// futures pair and leaves the other fields as they were.
    /// </summary>
    private void OnSymbolUpdateReceived(
       DataEvent<BinanceFuturesStreamSymbolUpdate> ev)
    {
        Publish(new SymbolUpdate(
            ev.Data.Symbol,
            ExchangeType,
            MarketType.Futures,
            cp => cp.Status = TradeMapper.ToCommon(ev.Data.Status)));

    }
}
