/*
 * Loads Coinbase spot trading rules when the service initializes and keeps them for snapshots.
 * InitializeService races the Advanced Trade symbol request against a 60-second delay. It maps
 * each returned symbol through MapSymbol and MapStatus into a CurrencyPair and replaces the stored
 * list only after every symbol has mapped. Each outcome (success, timeout, failed result or
 * exception) is reported to the availability service. Snapshot hands out a copy of the list, with
 * USDC as both the fee asset and the stable coin.
 */
namespace JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo;

using ApplicationCore.Primitives.Enums.Trade;
using ApplicationCore.Primitives.Interfaces.Initialization;
using ApplicationCore.Primitives.Models.Chart;
using ApplicationCore.Primitives.Models.ExchangeInfo;
using System.Linq;
using ApplicationCore.Utilities;
using Base;
using Coinbase.Net.Enums;
using Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using CryptoExchange.Net.CommonObjects;
using Microsoft.Extensions.Logging;
using Provider;

/// <summary>
///     Maintains Coinbase trading rules (step sizes, min notional) using the
///     client's Advanced Trade API.
/// </summary>
public sealed class CoinbaseInfoSubService(
    ExchangeAvailabilityService availability,
    ECC ecc,
    ILogger<CoinbaseInfoSubService> logger) : InitializableService, Common.IExchangeInfoService
{
    private readonly ExchangeAvailabilityService _availability = availability;
    /// <summary>
    /// Built once per instance from the shared client factory, using its exchange-info variant.
    /// </summary>
    private readonly Coinbase.Net.Clients.CoinbaseRestClient _client = ecc.Coinbase(ExchangeClientVariant.ExchangeInfo).Rest;
    /// <summary>
    /// Filled only by InitializeService and copied by Snapshot; it stays empty until an
    /// initialization succeeds.
    /// </summary>
    private readonly List<CurrencyPair> _currencyPairs = [];
    private const string Usdc = "USDC";
    private readonly ILogger<CoinbaseInfoSubService> _logger = logger;

    /// <summary>
    /// Backing delegate for the SymbolUpdated accessors, which add handlers to it and remove them
    /// from it.
    /// </summary>
    private Action<SymbolUpdate>? _symbolUpdated;

    /// <inheritdoc />
    public CommonExchangeType ExchangeType => CommonExchangeType.Coinbase;

    /// <inheritdoc />
    public string AlternativeFeeAsset => Usdc;

    /// <inheritdoc />
    public string MainStableCoin => Usdc;

    /// <inheritdoc />
    public event Action<SymbolUpdate>? SymbolUpdated
    {
        add => _symbolUpdated += value;
        remove => _symbolUpdated -= value;
    }

    /// <inheritdoc />
    protected override async Task InitializeService(CancellationToken ct = default)
    {
        _logger.LogInformation(Strings.InfoSubService_Coinbase_InitializeService, ExchangeType);

        const int initializeTimeoutSeconds = 60;
        var timeout = TimeSpan.FromSeconds(initializeTimeoutSeconds);

        try
        {
            var symbolsCallTask = _client.AdvancedTradeApi.ExchangeData
                .GetSymbolsAsync(ct: ct);
            var timeoutTask = Task.Delay(timeout, ct);

            // If the delay finishes first, the symbol request is left running and its result is
            // never read; cancelling ct also ends the delay and can lead here.
            if (await Task.WhenAny(symbolsCallTask, timeoutTask) == timeoutTask)
            {
                _logger.LogWarning(Strings.InfoSubService_Base_ExchangeInitializeTimedOut,
                    ExchangeType);

                _availability.NotifyExchangeUnavailable(ExchangeType);
                return;
            }

            // The task has already completed, so this only unwraps its result; an exception from
            // the request propagates to the catch below.
            var symbolsResult = await symbolsCallTask;

            if (!symbolsResult.Success)
            {
                _logger.LogError(Strings.InfoSubService_Base_ExchangeInitializeFailed,
                    ExchangeType, symbolsResult.Error);

                _availability.NotifyExchangeUnavailable(ExchangeType);
                return;
            }

            // A successful result with null Data gives an empty list, and the exchange is still
            // reported available with a count of zero.
            var currencyPairs = (symbolsResult.Data ?? [])
                .Select(MapSymbol)
                .ToList();

            // Clearing only after mapping means a throw inside MapSymbol leaves the previous pairs
            // in place.
            _currencyPairs.Clear();
            _currencyPairs.AddRange(currencyPairs);

            _logger.LogInformation(Strings.InfoSubService_Coinbase_InitializeSucceeded,
                ExchangeType, _currencyPairs.Count);

            _availability.NotifyExchangeAvailable(ExchangeType);
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, Strings.ExchangeInfoSubService_Base_InitializeFailed, ExchangeType);
            _availability.NotifyExchangeUnavailable(ExchangeType);
        }
    }

    /// <inheritdoc />
    public ExchangeInfoSnapshot Snapshot() =>
        new(
            ExchangeType,
            AlternativeFeeAsset,
            MainStableCoin,
            [.. _currencyPairs]);

    /// <summary>
    /// Disabled trading overrides any status, so Online with tradingDisabled true yields
    /// NotTrading; a null or unlisted status falls through to Trading.
    /// </summary>
    private static CommonSymbolStatus MapStatus(SymbolStatus? status, bool tradingDisabled)
    {
        if (tradingDisabled)
        {
            return CommonSymbolStatus.NotTrading;
        }

        return status switch
        {
            SymbolStatus.Online => CommonSymbolStatus.Trading,
            SymbolStatus.Disabled => CommonSymbolStatus.NotTrading,
            SymbolStatus.Delisted => CommonSymbolStatus.NotTrading,
            SymbolStatus.Offline => CommonSymbolStatus.NotTrading,
            SymbolStatus.Internal => CommonSymbolStatus.NotTrading,
            _ => CommonSymbolStatus.Trading
        };
    }

    private CurrencyPair MapSymbol(Coinbase.Net.Objects.Models.CoinbaseSymbol info)
    {
        // Null, zero or negative steps become null rather than a zero step, while the precision
        // below still reads the raw value.
        decimal? lotQuantityStep = info.QuantityStep is > 0 ? info.QuantityStep : null;
        // A missing or non-positive price step falls back to the shared minimum precision.
        var tickSize = info.PriceStep is > 0 ? info.PriceStep : TradeUtilities.MinPrecision;
        var contractMultiplier = decimal.One;

        // Limit and market orders get the same bounds, and a MaxOrderQuantity of 0 means no cap,
        // stored as decimal.MaxValue; assets are lower-cased, and null names become empty strings.
        return new CurrencyPair
        {
            Status = MapStatus(info.SymbolStatus, info.TradingDisabled),
            Symbol = info.Symbol,
            BaseAsset = info.BaseAsset?.ToLowerInvariant() ?? string.Empty,
            QuoteAsset = info.QuoteAsset?.ToLowerInvariant() ?? string.Empty,
            ExchangeType = ExchangeType,
            MarketType = MarketType.Spot,
            MinLotFilter = info.MinOrderQuantity,
            MaxLotFilter = info.MaxOrderQuantity > 0 ? info.MaxOrderQuantity : decimal.MaxValue,
            MarketMinLotFilter = info.MinOrderQuantity,
            MarketMaxLotFilter = info.MaxOrderQuantity > 0 ? info.MaxOrderQuantity : decimal.MaxValue,
            MinNotional = info.QuoteMinQuantity,
            LotQuantityStep = lotQuantityStep,
            LotQuantityPrecision = TradeUtilities.GetEffectiveDecimalPlaces(info.QuantityStep),
            TickSize = tickSize,
            ContractMultiplier = contractMultiplier
        };
    }
}
