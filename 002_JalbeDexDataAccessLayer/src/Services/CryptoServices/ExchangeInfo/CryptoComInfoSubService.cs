/*
 * Loads Crypto.com trading rules for spot and perpetual symbols when the service initializes and
 * keeps them for snapshots. InitializeService races the symbol request against a 60-second delay
 * and keeps only those two symbol types. It maps each one through MapSymbol into a CurrencyPair
 * and swaps the stored list only once all have mapped. Every outcome is reported to the
 * availability service. Snapshot returns a copy of the list with CRO as the alternative fee asset
 * and USDC as the main stable coin.
 */
namespace JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo;

using ApplicationCore.Primitives.Enums.Trade;
using ApplicationCore.Primitives.Interfaces.Initialization;
using ApplicationCore.Primitives.Models.Chart;
using ApplicationCore.Primitives.Models.ExchangeInfo;
using System.Linq;
using ApplicationCore.Utilities;
using CryptoCom.Net.Enums;
using Base;
using Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using CryptoExchange.Net.CommonObjects;
using Microsoft.Extensions.Logging;
using Provider;

/// <summary>
///     Maintains Crypto.com trading rules (step sizes, tick sizes) using the
///     client's exchange API.
/// </summary>
public sealed class CryptoComInfoSubService(
    ExchangeAvailabilityService availability,
    ECC ecc,
    ILogger<CryptoComInfoSubService> logger) : InitializableService, Common.IExchangeInfoService
{
    private readonly ExchangeAvailabilityService _availability = availability;
    /// <summary>
    /// Created per instance from the client factory's exchange-info variant.
    /// </summary>
    private readonly CryptoCom.Net.Clients.CryptoComRestClient _client = ecc.CryptoCom(ExchangeClientVariant.ExchangeInfo).Rest;
    /// <summary>
    /// Written only by a successful InitializeService and copied by Snapshot; it stays empty before
    /// that.
    /// </summary>
    private readonly List<CurrencyPair> _currencyPairs = [];
    private const string Usdc = "USDC";
    /// <summary>
    /// Returned as AlternativeFeeAsset, while USDC serves as MainStableCoin.
    /// </summary>
    private const string Cro = "CRO";
    private readonly ILogger<CryptoComInfoSubService> _logger = logger;

    /// <summary>
    /// Backing delegate for the SymbolUpdated accessors.
    /// </summary>
    private Action<SymbolUpdate>? _symbolUpdated;

    /// <inheritdoc />
    public CommonExchangeType ExchangeType => CommonExchangeType.CryptoCom;

    /// <inheritdoc />
    public string AlternativeFeeAsset => Cro;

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
        _logger.LogInformation(Strings.InfoSubService_CryptoCom_InitializeService, ExchangeType);

        const int initializeTimeoutSeconds = 60;
        var timeout = TimeSpan.FromSeconds(initializeTimeoutSeconds);

        try
        {
            var symbolsCallTask = _client.ExchangeApi.ExchangeData.GetSymbolsAsync(ct: ct);
            var timeoutTask = Task.Delay(timeout, ct);

            // Cancelling ct completes the delay too, so a cancellation can be logged as a timeout;
            // a late symbol response is then ignored.
            if (await Task.WhenAny(symbolsCallTask, timeoutTask) == timeoutTask)
            {
                _logger.LogWarning(Strings.InfoSubService_Base_ExchangeInitializeTimedOut,
                    ExchangeType);

                _availability.NotifyExchangeUnavailable(ExchangeType);
                return;
            }

            // Already completed, so this only unwraps the result; exceptions from the request
            // reach the catch below.
            var symbolsResult = await symbolsCallTask;

            if (!symbolsResult.Success)
            {
                _logger.LogError(Strings.InfoSubService_Base_ExchangeInitializeFailed,
                    ExchangeType, symbolsResult.Error);

                _availability.NotifyExchangeUnavailable(ExchangeType);
                return;
            }

            // Symbols of any other type are dropped before mapping, so MapSymbol sees only Spot or
            // Perpetual; null Data yields an empty list but still counts as available.
            var currencyPairs = (symbolsResult.Data ?? [])
                .Where(symbol => symbol.SymbolType is SymbolType.Spot or SymbolType.Perpetual)
                .Select(MapSymbol)
                .ToList();

            // Replacing only after mapping keeps the old pairs if MapSymbol throws.
            _currencyPairs.Clear();
            _currencyPairs.AddRange(currencyPairs);

            _logger.LogInformation(Strings.InfoSubService_CryptoCom_InitializeSucceeded,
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

    private CurrencyPair MapSymbol(CryptoCom.Net.Objects.Models.CryptoComSymbol info)
    {
        // Only Spot and Perpetual pass the filter, so every non-spot symbol here is a perpetual
        // and is recorded as Futures.
        var marketType = info.SymbolType == SymbolType.Spot
            ? MarketType.Spot
            : MarketType.Futures;

        // The raw tick size is kept even when zero, and precision then comes from
        // QuantityDecimals: a step of 0 with QuantityDecimals 4 gives precision 4.
        var lotQuantityStep = info.QuantityTickSize;
        var lotQuantityPrecision = lotQuantityStep > 0
            ? TradeUtilities.GetEffectiveDecimalPlaces(lotQuantityStep)
            : info.QuantityDecimals;
        // A non-positive price tick falls back to the shared minimum precision.
        var tickSize = info.PriceTickSize > 0 ? info.PriceTickSize : TradeUtilities.MinPrecision;
        var quoteQuantityPrecision = info.PriceDecimals;

        // Status depends only on the Tradable flag, assets are copied as given, and no lot limits
        // or minimum notional are assigned here.
        return new CurrencyPair
        {
            Status = info.Tradable ? CommonSymbolStatus.Trading : CommonSymbolStatus.NotTrading,
            Symbol = info.Symbol,
            BaseAsset = info.BaseAsset,
            QuoteAsset = info.QuoteAsset,
            ExchangeType = ExchangeType,
            MarketType = marketType,
            LotQuantityStep = lotQuantityStep,
            LotQuantityPrecision = lotQuantityPrecision,
            TickSize = tickSize,
            QuoteQuantityPrecision = quoteQuantityPrecision
        };
    }
}
