/*
 * Loads BitMart spot symbols and USD futures contracts and maps them into common CurrencyPair
 * records. BuildInitializationTasks starts one spot request and a single-item list of futures
 * requests on the REST client fetched in the constructor. MapSpot receives the symbol array and
 * MapFutures the list of contract arrays. All spot symbols are mapped, with fallbacks for missing
 * values, while futures are limited to perpetual contracts.
 */
using BitMart.Net.Clients;
using BitMart.Net.Enums;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Base;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo;

public sealed class BitmartInfoSubService : ExchangeInfoSubServiceBase<
    BitMart.Net.Objects.Models.BitMartSymbol[], 
    BitMart.Net.Objects.Models.BitMartContract[]>
{
    /// <summary>
    /// A concrete REST client, set once in the constructor and shared by both requests.
    /// </summary>
    private readonly BitMartRestClient _bitmart;
    public override CommonExchangeType ExchangeType => CommonExchangeType.Bitmart;
    public override string AlternativeFeeAsset => Consts.BmxAssetType;
    public override string MainStableCoin => Consts.MainStableCoin;

    public BitmartInfoSubService(ExchangeAvailabilityService availability, ECC ecc, 
        ILogger<BitmartInfoSubService> logger) : base(availability, logger)
    {
        // Only the REST client from the tuple is kept; the second element is discarded.
        var (rest, _) = ecc.Bitmart(ExchangeClientVariant.ExchangeInfo);
        _bitmart = rest;
    }

    /// <summary>
    /// The futures list holds one request, so MapFutures gets a list with a single contract array.
    /// </summary>
    protected override ExchangeInfoInitializationTasks<
        BitMart.Net.Objects.Models.BitMartSymbol[], 
        BitMart.Net.Objects.Models.BitMartContract[]> 
        BuildInitializationTasks(CancellationToken ct) =>
        new(_bitmart.SpotApi.ExchangeData.GetSymbolsAsync(ct: ct),
            [ _bitmart.UsdFuturesApi.ExchangeData.GetContractsAsync(ct: ct) ]);

    /// <summary>
    /// Every symbol is mapped with no status filter, and a null TradeStatus gives Status 0. Missing
    /// BaseMinQuantity and MinBuyQuantity values become 0. Lot precision counts the decimal places
    /// of QuoteIncrement; if that is missing it uses BaseMinQuantity, and 0 when both are missing.
    /// A PriceMaxPrecision of 0 or below uses TradeUtilities.MinPrecision as the tick size instead
    /// of deriving one.
    /// </summary>
    protected override List<CurrencyPair> MapSpot(BitMart.Net.Objects.Models.BitMartSymbol[] data) =>
        data.Select(b => new CurrencyPair
        {
            Symbol            = b.Symbol,
            BaseAsset         = b.BaseAsset,
            QuoteAsset        = b.QuoteAsset,
            ExchangeType      = CommonExchangeType.Bitmart,
            MarketType        = MarketType.Spot,
            Status            = b.TradeStatus is { } tradeStatus ? TradeMapper.ToCommon(tradeStatus) : 0,
            MinLotFilter      = b.BaseMinQuantity ?? 0,
            MinNotional       = b.MinBuyQuantity  ?? 0,
            LotQuantityStep   = b.QuoteIncrement,
            LotQuantityPrecision    = b.QuoteIncrement.HasValue
                ? TradeUtilities.GetEffectiveDecimalPlaces(b.QuoteIncrement.Value)
                : TradeUtilities.GetEffectiveDecimalPlaces(b.BaseMinQuantity ?? 0),
            QuoteQuantityPrecision  = b.PriceMaxPrecision,
            TickSize = b.PriceMaxPrecision > 0
                ? TradeUtilities.GetTickSizeByPrecision(b.PriceMaxPrecision)
                : TradeUtilities.MinPrecision
        }).ToList();

    /// <summary>
    /// Only perpetual contracts are kept. QuantityPrecision acts as a step value here: it is stored
    /// as LotQuantityStep, and its decimal places become the lot precision. PricePrecision is used
    /// directly as the tick size.
    /// </summary>
    protected override List<CurrencyPair> MapFutures(
        List<BitMart.Net.Objects.Models.BitMartContract[]> data) =>
        data.SelectMany(x => x)
            .Where(b => b.ProductType == ContractType.Perpetual)
            .Select(b => new CurrencyPair
            {
                Symbol            = b.Symbol,
                BaseAsset         = b.BaseAsset,
                QuoteAsset        = b.QuoteAsset,
                ExchangeType      = CommonExchangeType.Bitmart,
                MarketType        = MarketType.Futures,
                Status            = TradeMapper.ToCommon(b.Status),
                MinLotFilter      = b.MinQuantity,
                MaxLotFilter      = b.MaxQuantity,
                LotQuantityPrecision    = TradeUtilities.GetEffectiveDecimalPlaces(b.QuantityPrecision),
                LotQuantityStep   = b.QuantityPrecision,
                TickSize          = b.PricePrecision,
                ContractMultiplier = b.ContractQuantity,
            }).ToList();
}
