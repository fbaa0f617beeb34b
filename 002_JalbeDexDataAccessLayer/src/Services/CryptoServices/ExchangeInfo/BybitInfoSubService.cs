/*
 * Provides the Bybit V5 pieces that ExchangeInfoSubServiceBase needs: the pending spot and futures
 * requests, and mappers that turn their responses into CurrencyPair records. Futures requests are
 * held in a list, and MapFutures flattens every response in the matching list, so the request can
 * be split across several calls without changing the mapper. Both mappers fill missing filters
 * with 0 or fallback values instead of failing.
 */
using Bybit.Net.Clients;
using Bybit.Net.Enums;
using Bybit.Net.Interfaces.Clients;
using Bybit.Net.Objects.Models.V5;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Base;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using Microsoft.Extensions.Logging;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo;

/// <summary>
/// Bybit V5 exchange info sub-service.
/// Spot and USDT-margined linear perpetual rules share the unified /v5/market/instruments-info
/// endpoint, so the snapshot keeps the SPOT envelope as T1. Futures are requested with a limit of 1000.
/// </summary>
public sealed class BybitInfoSubService(
    ExchangeAvailabilityService availability,
    ECC ecc,
    ILogger<BybitInfoSubService> logger
) : ExchangeInfoSubServiceBase<BybitResponse<BybitSpotSymbol>, BybitResponse<BybitLinearInverseSymbol>>(availability, logger)
{
    /// <summary>
    /// Only the REST half of the factory result is used, because these rules are fetched through
    /// request and response calls.
    /// </summary>
    private readonly IBybitRestClient _restClient = ecc.Bybit(ExchangeClientVariant.ExchangeInfo).Rest;

    public override CommonExchangeType ExchangeType => CommonExchangeType.Bybit;

    /// <summary>
    /// MNT is given as the alternative fee asset; the main stablecoin is USDT.
    /// </summary>
    public override string AlternativeFeeAsset => "MNT";

    public override string MainStableCoin => "USDT";

    protected override ExchangeInfoInitializationTasks<BybitResponse<BybitSpotSymbol>, BybitResponse<BybitLinearInverseSymbol>> BuildInitializationTasks(CancellationToken ct)
    {
        var spotTask = _restClient.V5Api.ExchangeData.GetSpotSymbolsAsync(ct: ct);
        // The list has one Category.Linear request, capped at 1000 instruments.
        List<Task<CryptoExchange.Net.Objects.WebCallResult<BybitResponse<BybitLinearInverseSymbol>>>> futuresTasks = new(1)
        {
            _restClient.V5Api.ExchangeData.GetLinearInverseSymbolsAsync(Category.Linear, limit: 1000, ct: ct)
        };

        return new(spotTask, futuresTasks);
    }

    /// <summary>
    /// Null lot-size filters give 0 limits and 0 precisions. TickSize falls back to MinPrecision
    /// only when PriceFilter is null, so a reported tick of 0 is kept as it is.
    /// </summary>
    protected override List<CurrencyPair> MapSpot(BybitResponse<BybitSpotSymbol> data) =>
    [
        .. data.List.Select(s => new CurrencyPair
        {
            Symbol = s.Name,
            BaseAsset = s.BaseAsset,
            QuoteAsset = s.QuoteAsset,
            Status = TradeMapper.ToCommon(s.Status),
            ExchangeType = ExchangeType,
            MarketType = MarketType.Spot,
            MinLotFilter = s.LotSizeFilter?.MinOrderQuantity ?? 0,
            MaxLotFilter = s.LotSizeFilter?.MaxOrderQuantity ?? 0,
            MinNotional = s.LotSizeFilter?.MinOrderValue ?? 0,
            LotQuantityPrecision = TradeUtilities.GetEffectiveDecimalPlaces(s.LotSizeFilter?.BasePrecision ?? 0),
            LotQuantityStep = s.LotSizeFilter?.BasePrecision,
            QuoteQuantityPrecision = TradeUtilities.GetEffectiveDecimalPlaces(s.LotSizeFilter?.QuotePrecision ?? 0),
            TickSize = s.PriceFilter?.TickSize ?? TradeUtilities.MinPrecision
        })
    ];

    /// <summary>
    /// Category.Linear can also return other contract types; the Where clause keeps LinearPerpetual
    /// only. Quantity precision here comes from GetDecimalPlaces, not the effective variant used
    /// for spot. When LeverageFilter is missing, MaxLeverage defaults to 125. Otherwise it is cast
    /// to int, which drops any fraction: 12.5 becomes 12.
    /// </summary>
    protected override List<CurrencyPair> MapFutures(List<BybitResponse<BybitLinearInverseSymbol>> data) =>
    [
        .. data
            .SelectMany(page => page.List)
            .Where(s => s.ContractType == ContractTypeV5.LinearPerpetual)
            .Select(s => new CurrencyPair
            {
                Symbol = s.Name,
                BaseAsset = s.BaseAsset,
                QuoteAsset = s.QuoteAsset,
                Status = TradeMapper.ToCommon(s.Status),
                ExchangeType = ExchangeType,
                MarketType = MarketType.Futures,
                MinLotFilter = s.LotSizeFilter?.MinOrderQuantity ?? 0,
                MaxLotFilter = s.LotSizeFilter?.MaxOrderQuantity ?? 0,
                MinNotional = s.LotSizeFilter?.MinNotionalValue ?? 0,
                LotQuantityPrecision = TradeUtilities.GetDecimalPlaces(s.LotSizeFilter?.QuantityStep ?? 0),
                LotQuantityStep = s.LotSizeFilter?.QuantityStep,
                TickSize = s.PriceFilter?.TickSize ?? TradeUtilities.MinPrecision,
                MaxLeverage = s.LeverageFilter != null ? (int)s.LeverageFilter.MaxLeverage : 125
            })
    ];
}
