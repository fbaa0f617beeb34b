/*
 * Loads BingX spot symbols and perpetual futures contracts and maps both kinds to CurrencyPair
 * records. Unlike Binance, initialization returns only the two REST tasks and no live
 * subscription. Spot base and quote assets are parsed from the dashed symbol name. Futures
 * contracts give their assets directly, and their quantity step and tick size are derived from
 * precision digits.
 */
using BingX.Net.Interfaces.Clients;
using BingX.Net.Objects.Models;
using CryptoExchange.Net.Objects;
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

public sealed class BingXInfoSubService
    : ExchangeInfoSubServiceBase<BingXSymbol[], BingXContract[]>
{
    private readonly IBingXRestClient _rest;

    public override CommonExchangeType ExchangeType
        => CommonExchangeType.BingX;

    public override string AlternativeFeeAsset
        => Constants.Currency.Bx;

    public override string MainStableCoin
        => Constants.Currency.Usdt;

    public BingXInfoSubService(
        ExchangeAvailabilityService availability,
        ECC ecc,
        ILogger<BingXInfoSubService> logger)
        : base(availability, logger)
    {
        (_rest, _) = ecc.BingX(ExchangeClientVariant.ExchangeInfo);
    }

    protected override ExchangeInfoInitializationTasks<BingXSymbol[], BingXContract[]>
        BuildInitializationTasks(CancellationToken ct)
    {
        var spotTask
            = _rest.SpotApi.ExchangeData.GetSymbolsAsync(ct: ct);

        var futuresTasks = new List<Task<WebCallResult<BingXContract[]>>>(1)
        {
            _rest.PerpetualFuturesApi.ExchangeData.GetContractsAsync(ct: ct)
        };
        // The null subscription means BingX pairs get no live status updates after loading.
        return new(spotTask, futuresTasks, null);
    }

    protected override List<CurrencyPair> MapSpot(BingXSymbol[] data)
        => data.Select(MapSymbol).ToList();

    /// <summary>
    /// Each futures task returns an array, so the arrays are flattened before they are mapped.
    /// </summary>
    protected override List<CurrencyPair> MapFutures(List<BingXContract[]> data)
        => data.SelectMany(x => x).Select(MapContract).ToList();

    /// <summary>
    /// Trims and uppercases the name, then splits it on '-', dropping empty pieces. For example,
    /// "btc-usdt" gives ("BTC", "USDT"). A name without exactly two pieces, such as "BTCUSDT" or
    /// "A-B-C", returns the whole normalized name as the base with an empty quote. A null or blank
    /// name gives two empty strings.
    /// </summary>
    private static (string BaseAsset, string QuoteAsset) ParseBingXSymbolPair(string symbol)
    {
        if (string.IsNullOrWhiteSpace(symbol))
            return (string.Empty, string.Empty);

        var normalized = symbol.Trim().ToUpperInvariant();
        var parts = normalized.Split('-', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (parts.Length == 2)
            return (parts[0], parts[1]);

        return (normalized, string.Empty);
    }

    /// <summary>
    /// Symbol keeps the raw name, while base and quote come from the parsed uppercase form.
    /// Quantity precision is derived from StepSize. Market lot limits and MinNotional are not set,
    /// so they keep their defaults.
    /// </summary>
    private CurrencyPair MapSymbol(BingXSymbol s)
    {
        var (baseAsset, quoteAsset) = ParseBingXSymbolPair(s.Name);

        return new CurrencyPair
        {
            Symbol = s.Name,
            BaseAsset = baseAsset,
            QuoteAsset = quoteAsset,
            ExchangeType = ExchangeType,
            MarketType = MarketType.Spot,
            Status = TradeMapper.ToCommon(s.Status),
            MinLotFilter = s.MinOrderQuantity,
            MaxLotFilter = s.MaxOrderQuantity,
            LotQuantityPrecision = TradeUtilities.GetEffectiveDecimalPlaces(s.StepSize),
            LotQuantityStep = s.StepSize,
            TickSize = s.TickSize
        };
    }

    /// <summary>
    /// Step and tick are computed from the precision counts, not read from the exchange. Max lot is
    /// left unset. ContractSize is carried over as ContractMultiplier.
    /// </summary>
    private CurrencyPair MapContract(BingXContract c) => new()
    {
        Symbol = c.Symbol,
        BaseAsset = c.Asset,
        QuoteAsset = c.Currency,
        ExchangeType = ExchangeType,
        MarketType = MarketType.Futures,
        Status = TradeMapper.ToCommon(c.Status),
        MinLotFilter = c.MinOrderQuantity,
        LotQuantityPrecision = c.QuantityPrecision,
        LotQuantityStep = TradeUtilities.GetTickSizeByPrecision(c.QuantityPrecision),
        TickSize = TradeUtilities.GetTickSizeByPrecision(c.PricePrecision),
        ContractMultiplier = c.ContractSize
    };
}
