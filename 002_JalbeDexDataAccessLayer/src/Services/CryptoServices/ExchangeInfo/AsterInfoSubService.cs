/*
 * Builds Aster's spot and futures trading-pair catalogue on top of the shared flow in
 * ExchangeInfoSubServiceBase. The constructor gets an Aster REST client from ecc, and
 * BuildInitializationTasks uses it to start both exchange-info requests. MapSpot and MapFutures
 * turn the resulting payloads into CurrencyPair lists tagged with the Aster exchange type and the
 * matching market type.
 */
using Aster.Net.Clients;
using Aster.Net.Objects.Models;
using CryptoExchange.Net.Objects;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Constants.Info.Exchanges;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Base;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo;

public sealed class AsterInfoSubService : ExchangeInfoSubServiceBase<AsterSpotExchangeInfo, AsterExchangeInfo>
{
    private readonly AsterRestClient _restClient;
    public override CommonExchangeType ExchangeType => CommonExchangeType.Aster;

    /// <summary>
    /// Both values are read from the inherited SpotExchangeInfo rather than from a separate
    /// request.
    /// </summary>
    public override string AlternativeFeeAsset => SpotExchangeInfo.FeeCurrency;
    public override string MainStableCoin => SpotExchangeInfo.MainStableCoin;

    public AsterInfoSubService(ExchangeAvailabilityService availability, ECC ecc, ILogger<AsterInfoSubService> logger)
        : base(availability, logger)
    {
        // A failure while creating the client is printed to the console and then rethrown, so
        // construction still fails and no instance exists without a client.
        try
        {
            // Only the first element of the tuple returned for the ExchangeInfo variant is kept.
            var (aster, _) = ecc.Aster(ExchangeClientVariant.ExchangeInfo);
            _restClient = aster;
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);
            throw;
        }
    }

    protected override ExchangeInfoInitializationTasks<AsterSpotExchangeInfo, AsterExchangeInfo> BuildInitializationTasks(CancellationToken ct)
    {
        // Both requests start as soon as these calls are made, and neither is awaited here, so
        // they run concurrently. The futures list holds exactly one task, for the single futures
        // API.
        var spotExchangeInfoTask = _restClient.SpotApi.ExchangeData.GetExchangeInfoAsync(ct);
        List<Task<WebCallResult<AsterExchangeInfo>>> futuresExchangeInfoTasks = [_restClient.FuturesApi.ExchangeData.GetExchangeInfoAsync(ct)];
        return new ExchangeInfoInitializationTasks<AsterSpotExchangeInfo, AsterExchangeInfo>(spotExchangeInfoTask, futuresExchangeInfoTasks);
    }

    /// <summary>
    /// A missing lot-size or min-notional filter becomes 0, and a missing price filter falls back
    /// to TradeUtilities.MinPrecision. LotQuantityStep stays null when there is no lot-size filter.
    /// QuoteAssetPrecision is passed through GetEffectiveDecimalPlaces rather than copied as is.
    /// </summary>
    protected override List<CurrencyPair> MapSpot(AsterSpotExchangeInfo data)
        => data.Symbols.Select(b => new CurrencyPair
        {
            Symbol = b.Name,
            BaseAsset = b.BaseAsset,
            QuoteAsset = b.QuoteAsset,
            ExchangeType = ExchangeType,
            MarketType = MarketType.Spot,
            MinLotFilter = b.LotSizeFilter?.MinQuantity ?? 0,
            MaxLotFilter = b.LotSizeFilter?.MaxQuantity ?? 0,
            MinNotional = b.MinNotionalFilter?.MinNotional ?? 0,
            LotQuantityPrecision = b.QuantityPrecision,
            LotQuantityStep = b.LotSizeFilter?.StepSize,
            QuoteQuantityPrecision = TradeUtilities.GetEffectiveDecimalPlaces(b.QuoteAssetPrecision),
            TickSize = b.PriceFilter?.TickSize ?? TradeUtilities.MinPrecision,
            Status = TradeMapper.ToCommon(b.Status)
        }).ToList();

    /// <summary>
    /// Symbols from every futures payload are flattened into one sequence, and only perpetual
    /// contracts are kept. The field defaults match MapSpot.
    /// </summary>
    protected override List<CurrencyPair> MapFutures(List<AsterExchangeInfo> data)
        => data.SelectMany(b => b.Symbols)
            .Where(x => x.ContractType == Aster.Net.Enums.ContractType.Perpetual)
            .Select(b => new CurrencyPair
            {
                Symbol = b.Name,
                BaseAsset = b.BaseAsset,
                QuoteAsset = b.QuoteAsset,
                ExchangeType = ExchangeType,
                MarketType = MarketType.Futures,
                MinLotFilter = b.LotSizeFilter?.MinQuantity ?? 0,
                MaxLotFilter = b.LotSizeFilter?.MaxQuantity ?? 0,
                MinNotional = b.MinNotionalFilter?.MinNotional ?? 0,
                LotQuantityPrecision = b.QuantityPrecision,
                LotQuantityStep = b.LotSizeFilter?.StepSize,
                QuoteQuantityPrecision = TradeUtilities.GetEffectiveDecimalPlaces(b.QuoteAssetPrecision),
                TickSize = b.PriceFilter?.TickSize ?? TradeUtilities.MinPrecision,
                Status = TradeMapper.ToCommon(b.Status)
            }).ToList();
}
