/*
 * Loads Lighter market metadata once at initialization and turns each market descriptor into a
 * lowercase CurrencyPair kept in an in-memory list. InitializeService fetches the markets through
 * the client, replaces the list, and reports the exchange as available or unavailable to the
 * shared availability service. Snapshot hands out a copy of that list along with the fixed fee
 * asset and stable coin, so callers see whatever the last successful load stored.
 */
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Initialization;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Base;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Lighter;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo;

public sealed class LighterInfoSubService : InitializableService, IExchangeInfoService
{
    private readonly ExchangeAvailabilityService _availability;
    private readonly LighterMarketDataClient _client;
    private readonly ILogger<LighterInfoSubService> _logger;
    private readonly List<CurrencyPair> _symbols = [];

    public LighterInfoSubService(
        ExchangeAvailabilityService availability,
        LighterMarketDataClient client,
        ILogger<LighterInfoSubService> logger)
    {
        _availability = availability;
        _client = client;
        _logger = logger;
    }

    public CommonExchangeType ExchangeType => CommonExchangeType.Lighter;

    public string AlternativeFeeAsset => "lit";

    public string MainStableCoin => "usdc";

    public event Action<SymbolUpdate>? SymbolUpdated;

    /// <summary>
    /// The list is cleared only after GetMarketsAsync returns, so a failed fetch leaves the
    /// previous symbols in place. Any exception is logged and turns into an unavailable notice
    /// instead of propagating to the caller.
    /// </summary>
    protected override async Task InitializeService(CancellationToken ct = default)
    {
        try
        {
            var markets = await _client.GetMarketsAsync(ct).ConfigureAwait(false);

            _symbols.Clear();
            _symbols.AddRange(markets.Select(MapToPair));

            _availability.NotifyExchangeAvailable(ExchangeType);
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Failed to initialize Lighter symbol metadata.");
            _availability.NotifyExchangeUnavailable(ExchangeType);
        }
    }

    /// <summary>
    /// The spread copies the symbols into a new collection, so later reloads of _symbols do not
    /// change a snapshot already handed out.
    /// </summary>
    public ExchangeInfoSnapshot Snapshot() =>
        new(ExchangeType, AlternativeFeeAsset, MainStableCoin, [.. _symbols]);

    /// <summary>
    /// Both assets are lowercased before the display symbol is built, so Lighter pairs use the same
    /// casing as the lowercase fee and stable coin strings.
    /// </summary>
    private static CurrencyPair MapToPair(LighterMarketDescriptor descriptor)
    {
        var baseAsset = descriptor.BaseAsset.ToLowerInvariant();
        var quoteAsset = descriptor.QuoteAsset.ToLowerInvariant();
        var displaySymbol = CurrencyPair.ConstructDisplaySymbol(baseAsset, quoteAsset);

        // Any market type other than "spot", in any casing, including unknown values, is treated
        // as futures.
        var marketType = string.Equals(descriptor.MarketType, "spot", StringComparison.OrdinalIgnoreCase)
            ? MarketType.Spot
            : MarketType.Futures;

        // Decimals of 2 give 1 / 10^2 = 0.01. Zero or negative decimals fall back to a whole-unit
        // tick of 1 instead of dividing by a power of ten.
        var tickSize = descriptor.SupportedPriceDecimals <= 0
            ? 1m
            : 1m / (decimal)Math.Pow(10, descriptor.SupportedPriceDecimals);

        // The numeric market id becomes the Symbol, and the readable name lives only in
        // DisplaySymbol. Lot maximums are unbounded with decimal.MaxValue, precisions are clamped
        // to at least 0, and a non-positive contract multiplier falls back to 1.
        return new CurrencyPair
        {
            ExchangeType = CommonExchangeType.Lighter,
            MarketType = marketType,
            Symbol = descriptor.MarketId.ToString(),
            BaseAsset = baseAsset,
            QuoteAsset = quoteAsset,
            DisplaySymbol = displaySymbol,
            Status = string.Equals(descriptor.Status, "active", StringComparison.OrdinalIgnoreCase)
                ? CommonSymbolStatus.Trading
                : CommonSymbolStatus.NotTrading,
            MinLotFilter = descriptor.MinBaseAmount,
            MaxLotFilter = decimal.MaxValue,
            MarketMinLotFilter = descriptor.MinBaseAmount,
            MarketMaxLotFilter = decimal.MaxValue,
            MinNotional = descriptor.MinQuoteAmount,
            TickSize = tickSize,
            LotQuantityPrecision = Math.Max(0, descriptor.SupportedSizeDecimals),
            QuoteQuantityPrecision = Math.Max(0, descriptor.SupportedPriceDecimals),
            ContractMultiplier = descriptor.ContractMultiplier > 0 ? descriptor.ContractMultiplier : 1,
            MarketPrice = descriptor.LastTradePrice,
            Volume24H = descriptor.DailyBaseVolume,
            Change24H = descriptor.DailyPriceChange
        };
    }
}
