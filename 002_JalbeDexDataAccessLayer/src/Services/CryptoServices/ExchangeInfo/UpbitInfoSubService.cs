/*
 * Loads Upbit's spot market list and per-market configuration, and turns each market with a config
 * into a standardized spot CurrencyPair. BuildInitializationTasks starts one background task that
 * first requests the symbol list and then requests configuration in batches. The task returns both
 * arrays as a tuple inside a single WebCallResult. MapSpot later joins that tuple by symbol and
 * maps each match through SplitMarket. The futures side is always empty.
 */
using System.Linq;
using CryptoExchange.Net.Objects;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Base;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using Upbit.Net.Objects.Models;
using Upbit.Net.Interfaces.Clients;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo;

/// <summary>
/// Upbit exchange info subservice
/// </summary>
public sealed class UpbitInfoSubService : ExchangeInfoSubServiceBase<UpbitSymbolTuple, object>
{
    private readonly IUpbitRestClient _client;

    /// <summary>
    /// Common exchange type this subservice targets
    /// </summary>
    public override CommonExchangeType ExchangeType => CommonExchangeType.Upbit;

    /// <summary>
    /// Alternative fee asset for Upbit
    /// </summary>
    public override string AlternativeFeeAsset => "KRW";

    /// <summary>
    /// Base stable coin for Upbit
    /// </summary>
    public override string MainStableCoin => "KRW";

    /// <summary>
    /// Initializes the Upbit info subservice
    /// </summary>
    public UpbitInfoSubService(ExchangeAvailabilityService availability, ECC ecc, ILogger<UpbitInfoSubService> logger) : base(availability, logger)
    {
        // Only the REST client from the returned tuple is kept; the second element is discarded.
        var (client, _) = ecc.Upbit(ExchangeClientVariant.ExchangeInfo);
        _client = client;
    }

    /// <summary>
    /// Builds the initialization tasks for symbols
    /// </summary>
    protected override ExchangeInfoInitializationTasks<UpbitSymbolTuple, object> BuildInitializationTasks(CancellationToken ct)
    {
        var symbols = Task.Run(async () =>
        {
            var response = await _client.SpotApi.ExchangeData.GetSymbolsAsync(false, ct);
            if (!response.Success)
            {
                // If the symbol list fails, the call's metadata and error are copied onto a result
                // holding two empty arrays, and no config requests are made.
                return new WebCallResult<UpbitSymbolTuple>(response.ResponseStatusCode, response.HttpVersion, response.ResponseHeaders, response.ResponseTime, response.ResponseLength, response.OriginalData, response.RequestId, response.RequestUrl, response.RequestBody, response.RequestMethod, response.RequestHeaders, response.DataSource, new([], []), response.Error);
            }

            // Holds the most recent config call, whose metadata and error become those of the
            // combined result.
            WebCallResult<UpbitSymbolConfig[]>? configResponse = null;
            var allConfigs = Array.Empty<UpbitSymbolConfig>();
            // Symbols are sent 128 at a time as one comma-joined string. For example, 300 symbols
            // give three calls of 128, 128 and 44.
            foreach (var chunk in response.Data.Chunk(128))
            {
                var symbolsChunk = string.Join(',', chunk.Select(static x => x.Symbol));
                var configResponse2 = await _client.SpotApi.ExchangeData.GetSymbolConfigAsync(symbolsChunk, ct);
                // A failing batch throws away configs gathered so far and stops the loop. Keeping
                // the failed response passes its Error into the returned result.
                if (!configResponse2.Success)
                {
                    configResponse = configResponse2;
                    allConfigs = [];
                    break;
                }

                configResponse = configResponse2; // Store the last config response for metadata
                // Each batch builds a new array from the previous contents plus the new configs.
                allConfigs = [.. allConfigs, .. configResponse2.Data];
            }

            // The combined result takes its metadata and error from the last config call, but its
            // data is the full symbol list paired with all gathered configs.
            return new WebCallResult<UpbitSymbolTuple>(configResponse!.ResponseStatusCode, configResponse.HttpVersion, configResponse.ResponseHeaders, configResponse.ResponseTime, configResponse.ResponseLength, configResponse.OriginalData, configResponse.RequestId, configResponse.RequestUrl, configResponse.RequestBody, configResponse.RequestMethod, configResponse.RequestHeaders, configResponse.DataSource, new(response.Data, allConfigs), configResponse.Error);
        }, ct);

        // No futures for Upbit
        var futuresTasks = new List<Task<WebCallResult<object>>>();

        return new ExchangeInfoInitializationTasks<UpbitSymbolTuple, object>(symbols, futuresTasks, null);
    }

    /// <summary>
    /// Maps raw spot symbols to standardized CurrencyPair instances
    /// </summary>
    protected override List<CurrencyPair> MapSpot(UpbitSymbolTuple data)
    {
        var (symbols, configs) = data;
        // This is an inner join, so a symbol without a matching config yields no pair. A symbol
        // matched by several configs yields one pair per match.
        var result = symbols.Join(configs, static x => x.Symbol, static y => y.Symbol, static (s, cfg) => new { s, cfg }).Select(x => MapSymbol(x.s, x.cfg)).ToList();
        return result;
    }

    /// <summary>
    /// Upbit does not support futures via this subservice
    /// </summary>
    protected override List<CurrencyPair> MapFutures(List<object> data) => [];

    /// <summary>
    /// Splits "KRW-BTC" into BaseAsset=BTC, QuoteAsset=KRW
    /// </summary>
    private static (string baseAsset, string quoteAsset) SplitMarket(string market)
    {
        // Blank or whitespace input maps to two empty assets.
        if (string.IsNullOrWhiteSpace(market))
        {
            return (string.Empty, string.Empty);
        }

        var normalized = market.Trim().ToUpperInvariant();
        // "krw-btc " is normalized to "KRW-BTC", which splits into ["KRW", "BTC"] and returns
        // (BTC, KRW).
        var parts = normalized.Split('-', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (parts.Length == 2)
        {
            return (parts[1], parts[0]);
        }

        // Input that does not split into exactly two parts, such as "BTC" or "A-B-C", becomes the
        // base asset with an empty quote.
        return (normalized, string.Empty);
    }

    /// <summary>
    /// Maps spot symbol with associated configuration to a CurrencyPair
    /// </summary>
    private CurrencyPair MapSymbol(UpbitSymbol s, UpbitSymbolConfig cfg)
    {
        // Status is always Trading, and Symbol keeps the original casing. TickSize comes from the
        // config's TickQuantity.
        var (baseAsset, quoteAsset) = SplitMarket(s.Symbol);
        return new()
        {
            Status = CommonSymbolStatus.Trading,
            Symbol = s.Symbol,
            BaseAsset = baseAsset,
            QuoteAsset = quoteAsset,
            ExchangeType = ExchangeType,
            MarketType = MarketType.Spot,
            TickSize = cfg.TickQuantity
        };
    }
}
