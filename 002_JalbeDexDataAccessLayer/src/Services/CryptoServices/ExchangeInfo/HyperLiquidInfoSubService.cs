/*
 * Builds HyperLiquid's list of tradable currency pairs by requesting spot and futures metadata
 * with tickers over REST, then turning each matched symbol/ticker pair into a CurrencyPair. The
 * base class takes the request tasks from BuildInitializationTasks and later passes their results
 * to MapSpot and MapFutures. Spot pairs take their base and quote names either from a parsed
 * canonical exchange name or from the asset records. Futures pairs are quoted in MainStableCoin.
 * Lot steps come from quantity decimals, and tick sizes come from the mark price's decimal places.
 */
using HyperLiquid.Net.Interfaces.Clients;
using HyperLiquid.Net.Objects.Models;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Base;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo;

public sealed class HyperLiquidInfoSubService(ExchangeAvailabilityService availability, ECC ecc,
    ILogger<HyperLiquidInfoSubService> logger) : ExchangeInfoSubServiceBase<HyperLiquidExchangeInfoAndTickers,
    HyperLiquidFuturesExchangeInfoAndTickers>(availability, logger)
{
    /// <summary>
    /// The REST client is taken once at construction from the exchange-info variant and serves both
    /// the spot and futures requests.
    /// </summary>
    private readonly IHyperLiquidRestClient _restClient = ecc.HyperLiquid(ExchangeClientVariant.ExchangeInfo).Rest;

    public override CommonExchangeType ExchangeType => CommonExchangeType.HyperLiquid;

    public override string AlternativeFeeAsset => "UETH";

    public override string MainStableCoin => "USDC";

    /// <summary>
    /// The futures side is a collection holding one request here, and MapFutures reads only the
    /// first of its results.
    /// </summary>
    protected override ExchangeInfoInitializationTasks<HyperLiquidExchangeInfoAndTickers,
        HyperLiquidFuturesExchangeInfoAndTickers> BuildInitializationTasks(CancellationToken ct) => new(
        _restClient.SpotApi.ExchangeData.GetExchangeInfoAndTickersAsync(ct),
        [_restClient.FuturesApi.ExchangeData.GetExchangeInfoAndTickersAsync(ct)]);

    /// <summary>
    /// The inner join keeps only symbols whose Name equals some ticker's Symbol. Symbols without a
    /// ticker are dropped, and a name matched by several tickers yields several pairs.
    /// </summary>
    protected override List<CurrencyPair> MapSpot(HyperLiquidExchangeInfoAndTickers data)
        => data.ExchangeInfo.Symbols
            .Join(data.Tickers, symbol => symbol.Name, ticker => ticker.Symbol,
                (symbol, ticker) => new { Symbol = symbol, Ticker = ticker })
            .Select(pair => Map(pair.Symbol, pair.Ticker))
            .ToList();

    protected override List<CurrencyPair> MapFutures(List<HyperLiquidFuturesExchangeInfoAndTickers> data)
    {
        // First throws when the list is empty, so at least one futures result must be present.
        var info = data.First();

        return info.ExchangeInfo.Symbols
            .Join(info.Tickers, symbol => symbol.Name, ticker => ticker.Symbol,
                (symbol, ticker) => new { Symbol = symbol, Ticker = ticker })
            .Select(pair => Map(pair.Symbol, pair.Ticker))
            .ToList();
    }

    /// <summary>
    /// Returns ten to the minus value. For example, 3 gives 1 / 10 / 10 / 10 = 0.001, while zero or
    /// a negative value gives 1.
    /// </summary>
    private static decimal PowerOfTen(int value)
    {
        if (value <= 0)
            return 1m;

        var result = 1m;
        for (var i = 0; i < value; i++)
            result /= 10m;

        return result;
    }

    /// <summary>
    /// Slash-separated input is uppercased and joined without a separator, so "eth / usdc" becomes
    /// "ETHUSDC". Other input is uppercased and suffixed with USDC unless it already ends with it,
    /// so "sol" becomes "SOLUSDC". Blank input gives an empty string.
    /// </summary>
    private static string NormalizeDisplaySymbol(string? symbol)
    {
        if (string.IsNullOrWhiteSpace(symbol))
            return string.Empty;

        symbol = symbol.Trim();
        if (symbol.Contains('/'))
            return string.Concat(symbol.Split('/', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
                .Select(part => part.ToUpperInvariant()));

        var upper = symbol.ToUpperInvariant();
        return upper.EndsWith("USDC", StringComparison.Ordinal)
            ? upper
            : $"{upper}USDC";
    }

    /// <summary>
    /// Both "btc/usdc" and "btc-usdc" give ("BTC", "USDC"). Any other shape, including a slash with
    /// three parts and no dash, returns the whole uppercased text as base with an empty quote.
    /// </summary>
    private static (string Base, string Quote) TryParseCanonicalSymbol(string? symbol)
    {
        if (string.IsNullOrWhiteSpace(symbol))
            return (string.Empty, string.Empty);

        var trimmed = symbol.Trim();
        if (trimmed.Contains('/'))
        {
            var parts = trimmed.Split('/', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 2)
                return (parts[0].ToUpperInvariant(), parts[1].ToUpperInvariant());
        }

        var upper = trimmed.ToUpperInvariant();
        var dashParts = upper.Split('-', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
        return dashParts.Length == 2
            ? (dashParts[0], dashParts[1])
            : (upper, string.Empty);
    }

    private CurrencyPair Map(HyperLiquidSymbol symbol, HyperLiquidTicker ticker)
    {
        var baseDecimals = symbol.BaseAsset.QuantityDecimals;
        var lotStep = PowerOfTen(baseDecimals);
        // Non-canonical symbols pass an empty string, so both names fall back to the asset
        // records.
        var parsed = TryParseCanonicalSymbol(symbol.IsCanonical ? symbol.ExchangeName : "");
        var baseAsset = !string.IsNullOrWhiteSpace(parsed.Base)
            ? parsed.Base
            : symbol.BaseAsset.Name;
        var quoteAsset = !string.IsNullOrWhiteSpace(parsed.Quote)
            ? parsed.Quote
            : symbol.QuoteAsset.Name;

        // The leading U is stripped only for the display symbol of a non-canonical base asset;
        // BaseAsset keeps the unstripped name.
        var normalizedBase = (!symbol.BaseAsset.IsCanonical
                              && !string.IsNullOrEmpty(baseAsset)
                              && baseAsset[0] == 'U')
            ? baseAsset[1..]
            : baseAsset;
        // Tick size follows the decimal places of the current mark price, so it reflects the
        // ticker snapshot rather than symbol metadata.
        return new CurrencyPair
        {
            Symbol = symbol.Name,
            DisplaySymbol = NormalizeDisplaySymbol(string.IsNullOrWhiteSpace(quoteAsset)
                ? normalizedBase
                : normalizedBase + MarketConstants.Separator + quoteAsset),
            BaseAsset = baseAsset,
            QuoteAsset = quoteAsset,
            ExchangeType = ExchangeType,
            MarketType = MarketType.Spot,
            MinLotFilter = lotStep,
            LotQuantityPrecision = baseDecimals,
            LotQuantityStep = lotStep,
            TickSize = TradeUtilities.GetTickSizeByPrecision(TradeUtilities.GetEffectiveDecimalPlaces(ticker.MarkPrice)),
            Status = CommonSymbolStatus.Trading,
        };
    }

    private CurrencyPair Map(HyperLiquidFuturesSymbol symbol, HyperLiquidFuturesTicker ticker)
    {
        // Futures pairs use the symbol name as base, set no DisplaySymbol, and mark delisted
        // symbols as NotTrading.
        var lotStep = PowerOfTen(symbol.QuantityDecimals);
        return new CurrencyPair
        {
            Symbol = symbol.Name,
            BaseAsset = symbol.Name,
            QuoteAsset = MainStableCoin,
            ExchangeType = ExchangeType,
            MarketType = MarketType.Futures,
            MinLotFilter = lotStep,
            LotQuantityPrecision = symbol.QuantityDecimals,
            LotQuantityStep = lotStep,
            TickSize = TradeUtilities.GetTickSizeByPrecision(TradeUtilities.GetEffectiveDecimalPlaces(ticker.MarkPrice)),
            Status = symbol.IsDelisted ? CommonSymbolStatus.NotTrading : CommonSymbolStatus.Trading,
        };
    }
}
