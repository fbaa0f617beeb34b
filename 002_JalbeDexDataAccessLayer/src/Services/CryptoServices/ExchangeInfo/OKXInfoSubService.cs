/*
 * Loads OKX instrument metadata, converts it into exchange-neutral currency pairs, and keeps each
 * pair's status current from a live feed. BuildInitializationTasks starts one spot symbol request,
 * a futures request list that holds only the perpetual swap request, and the swap symbol-update
 * subscription. MapSpot and MapFutures turn the spot and swap results into CurrencyPair lists.
 * Once subscribed, each socket message passes through OnSymbolUpdateDataReceived, which publishes
 * one status update per instrument.
 */
using OKX.Net.Clients;
using OKX.Net.Enums;
using OKX.Net.Interfaces.Clients;
using OKX.Net.Objects.Public;
using JalbeDex.ApplicationCore.Exceptions;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Base;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using Microsoft.Extensions.Logging;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo;

public sealed class OKXInfoSubService : ExchangeInfoSubServiceBase<OKXInstrument[], OKXInstrument[]>
{
    private readonly IOKXRestClient _exchangeClient;
    private readonly IOKXSocketClient _socketClient;
    private readonly SubscriptionLifecycle _symbolUpdateDataSubscription;

    public override CommonExchangeType ExchangeType => CommonExchangeType.OKX;
    public override string AlternativeFeeAsset => "OKB";
    public override string MainStableCoin => MainStableCoins.USDT;

    public OKXInfoSubService(ExchangeAvailabilityService availability, ECC ecc, ILogger<OKXInfoSubService> logger) : base(availability, logger)
    {
        (_exchangeClient, _socketClient) = ecc.OKX(ExchangeClientVariant.ExchangeInfo);
        // The factory subscribes only to swap instruments. A failed subscribe throws through
        // ThrowIfNotSuccess, so the lifecycle never receives an unsuccessful subscription result.
        _symbolUpdateDataSubscription = new(async ct =>
        {
            var result = await _socketClient.UnifiedApi.ExchangeData.SubscribeToSymbolUpdatesAsync(InstrumentType.Swap, OnSymbolUpdateDataReceived, ct);
            ExchangeException.ThrowIfNotSuccess(result);
            return new RenewableSubscription(result.Data, null);
        }, null);
    }

    protected override ExchangeInfoInitializationTasks<OKXInstrument[], OKXInstrument[]>
        BuildInitializationTasks(CancellationToken ct)
    {
        var spotTickersTask = _exchangeClient.UnifiedApi.ExchangeData.GetSymbolsAsync(InstrumentType.Spot,ct: ct);
        List<Task<CryptoExchange.Net.Objects.WebCallResult<OKXInstrument[]>>> futureTickersTasks =
        [
            _exchangeClient.UnifiedApi.ExchangeData.GetSymbolsAsync(InstrumentType.Swap,ct: ct),
        ];
        // The subscription start is created together with the REST requests, so it runs at the
        // same time as symbol loading rather than after it.
        return new(spotTickersTask, futureTickersTasks, _symbolUpdateDataSubscription.StartAsync(false));
    }

    /// <summary>
    /// Absent fields get fallbacks: minimum lot 0, tick size TradeUtilities.MinPrecision, and a
    /// quantity precision counted from a lot size of 0.
    /// </summary>
    protected override List<CurrencyPair> MapSpot(OKXInstrument[] data)
        => data.Select(t => new CurrencyPair
        {
            Status = TradeMapper.ToCommon(t.State),
            Symbol = t.Symbol,
            BaseAsset = t.BaseAsset,
            QuoteAsset = t.QuoteAsset,
            ExchangeType = ExchangeType,
            MarketType = MarketType.Spot,
            MinLotFilter = t.MinimumOrderSize ?? 0,
            TickSize = t.TickSize ?? TradeUtilities.MinPrecision,
            LotQuantityPrecision = TradeUtilities.GetDecimalPlaces(t.LotSize ?? 0),
        }).ToList();

    /// <summary>
    /// Results from every futures request are flattened into one list. Base and quote are split at
    /// the first dash, so instruments whose underlying has no dash are dropped instead of throwing
    /// on a negative index. For example, 'ETH-USD' has its dash at 3, giving 'ETH' and 'USD'. A
    /// missing contract value gives a multiplier of 1.
    /// </summary>
    protected override List<CurrencyPair> MapFutures(List<OKXInstrument[]> data)
        => data.SelectMany(t => t).Where(t => t.Underlying.Contains('-')).Select(t =>
        {
            // From underlying 'BTC-USDT' → base='BTC', quote='USDT'
            var dash = t.Underlying.IndexOf('-');
            return new CurrencyPair
            {
                Status = TradeMapper.ToCommon(t.State),
                Symbol = t.Symbol,
                BaseAsset = t.Underlying[..dash],
                QuoteAsset = t.Underlying[(dash + 1)..],
                ExchangeType = ExchangeType,
                MarketType = MarketType.Futures,
                MinLotFilter = t.MinimumOrderSize ?? 0,
                TickSize = t.TickSize ?? TradeUtilities.MinPrecision,
                LotQuantityPrecision = TradeUtilities.GetDecimalPlaces(t.LotSize ?? 0),
                LotQuantityStep = t.LotSize,
                ContractMultiplier = t.ContractValue ?? 1m
            };
        }).ToList();

    /// <summary>
    /// Each instrument in a pushed batch publishes its own SymbolUpdate. The update is keyed by
    /// symbol, exchange and mapped instrument type, and its callback overwrites only Status on the
    /// matching pair.
    /// </summary>
    private void OnSymbolUpdateDataReceived(CryptoExchange.Net.Objects.Sockets.DataEvent<OKXInstrument[]> data)
    {
        foreach (var item in data.Data)
        {
            Publish(new SymbolUpdate(
                item.Symbol,
                CommonExchangeType.OKX,
                TradeMapper.ToCommon(item.InstrumentType),
                t => t.Status = TradeMapper.ToCommon(item.State)));
        }
    }
}
