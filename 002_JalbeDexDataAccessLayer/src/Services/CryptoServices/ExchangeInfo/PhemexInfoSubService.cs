/*
 * Turns the Phemex product catalogue into CurrencyPair records and serves them as exchange-info
 * snapshots. Initialization fetches the products through the market-data client, replaces the
 * cached pair list and reports the exchange as available. Any exception is logged and reported as
 * unavailability rather than thrown. Snapshot hands out a copy of the list, so callers never hold
 * the live collection. The symbol-update event has thread-safe subscribe and unsubscribe
 * accessors, but nothing here raises it.
 */
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Initialization;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Base;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Phemex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo;

/// <summary>
/// Phemex public product-information sub-service. Thin DTO-to-
/// <see cref="CurrencyPair"/> mapper; SDK ownership lives in the Phemex
/// wrapper clients.
/// </summary>
public sealed class PhemexInfoSubService : InitializableService, IExchangeInfoService
{
    private readonly ExchangeAvailabilityService availability;
    private readonly PhemexMarketDataClient client;
    private readonly ILogger<PhemexInfoSubService> logger;

    /// <summary>
    /// Backing delegate for SymbolUpdated; null while there are no subscribers.
    /// </summary>
    private event Action<SymbolUpdate>? symbolUpdated;

    /// <summary>Phemex's exchange type.</summary>
    public CommonExchangeType ExchangeType => CommonExchangeType.Phemex;
    /// <summary>Phemex has no commission-waiver asset.</summary>
    public string AlternativeFeeAsset => string.Empty;
    /// <summary>Phemex's primary stable-coin quote asset.</summary>
    public string MainStableCoin => "USDT";

    /// <summary>Per-exchange symbol-update multicast; never fires for Phemex v1.</summary>
    public event Action<SymbolUpdate>? SymbolUpdated
    {
        // Delegates are immutable, so this builds a combined delegate from the current value. It
        // stores it only if no other thread changed the field meanwhile, and otherwise retries, so
        // concurrent subscribers are not lost.
        add
        {
            Action<SymbolUpdate>? initial, snapshot;
            do
            {
                initial = symbolUpdated;
                snapshot = initial + value;
            } while (!ReferenceEquals(Interlocked.CompareExchange(ref symbolUpdated, snapshot, initial), initial));
        }
        remove
        {
            Action<SymbolUpdate>? initial, snapshot;
            do
            {
                initial = symbolUpdated;
                // Removing a handler that was never added leaves the delegate unchanged; removing
                // the last one yields null.
                snapshot = initial - value;
            } while (!ReferenceEquals(Interlocked.CompareExchange(ref symbolUpdated, snapshot, initial), initial));
        }
    }

    /// <summary>Constructs the sub-service.</summary>
    /// <param name="availability">Canary probe publisher.</param>
    /// <param name="client">Phemex public client.</param>
    /// <param name="logger">Diagnostic logger.</param>
    public PhemexInfoSubService(ExchangeAvailabilityService availability,
        PhemexMarketDataClient client,
        ILogger<PhemexInfoSubService> logger)
    {
        this.availability = availability;
        this.client = client;
        this.logger = logger;
    }

    /// <summary>Snapshot list, rebuilt by each successful init call.</summary>
    private readonly List<CurrencyPair> pairs = new();

    /// <summary>Loads Phemex product-catalogue symbol info.</summary>
    protected override async Task InitializeService(CancellationToken ct = default)
    {
        try
        {
            var products = await client.GetProductsAsync(ct).ConfigureAwait(false);
            // Runs only after the fetch has succeeded, so a failed call keeps the previous list.
            // Clearing first makes a repeated init replace entries instead of appending
            // duplicates.
            pairs.Clear();
            pairs.AddRange(products.Select(product =>
            {
                // Only a case-insensitive "Spot" is spot; any other type, including null, is
                // treated as futures.
                var marketType = string.Equals(product.Type, "Spot", StringComparison.OrdinalIgnoreCase)
                    ? MarketType.Spot
                    : MarketType.Futures;

                // With no base currency the whole symbol becomes the base asset. A missing quote
                // defaults to "usd", and both assets are lowercased.
                var baseAsset = (string.IsNullOrWhiteSpace(product.BaseCurrency)
                    ? product.Symbol
                    : product.BaseCurrency).ToLowerInvariant();
                var quoteAsset = (string.IsNullOrWhiteSpace(product.QuoteCurrency) ? "usd" : product.QuoteCurrency)
                    .ToLowerInvariant();

                // A supplied display symbol loses its dots and any "_PERP", then is uppercased:
                // "btc.usdt_perp" gives "BTCUSDT". Max lot filters are -1, both min lot filters
                // take the minimum order quantity, and missing tick size, lot step and multiplier
                // become 0.01, null and 1.
                return new CurrencyPair
                {
                    ExchangeType = CommonExchangeType.Phemex,
                    MarketType = marketType,
                    Symbol = product.Symbol,
                    BaseAsset = baseAsset,
                    QuoteAsset = quoteAsset,
                    DisplaySymbol = string.IsNullOrWhiteSpace(product.DisplaySymbol)
                        ? CurrencyPair.ConstructDisplaySymbol(baseAsset, quoteAsset)
                        : product.DisplaySymbol
                            .Replace(".", string.Empty, StringComparison.Ordinal)
                            .Replace("_PERP", string.Empty, StringComparison.OrdinalIgnoreCase)
                            .ToUpperInvariant(),
                    Status = MapStatus(product.Status),
                    MinLotFilter = product.MinOrderQty,
                    MaxLotFilter = -1,
                    MarketMinLotFilter = product.MinOrderQty,
                    MarketMaxLotFilter = -1,
                    MinNotional = product.MinOrderValue,
                    TickSize = product.TickSize > 0 ? product.TickSize : 0.01m,
                    LotQuantityStep = product.LotSize > 0 ? product.LotSize : null,
                    LotQuantityPrecision = TradeUtilities.GetEffectiveDecimalPlaces(product.LotSize),
                    ContractMultiplier = product.ContractMultiplier > 0 ? product.ContractMultiplier : 1m,
                };
            }));
            // Availability is announced only once the list has been rebuilt.
            availability.NotifyExchangeAvailable(ExchangeType);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Phemex init failed");
            availability.NotifyExchangeUnavailable(ExchangeType);
        }
    }

    /// <summary>Returns the current snapshot.</summary>
    public ExchangeInfoSnapshot Snapshot()
        => new(ExchangeType, AlternativeFeeAsset, MainStableCoin, pairs.ToList());

    /// <summary>
    /// Matching is exact and case-sensitive, so "trading", null or any unknown text maps to
    /// NotTrading.
    /// </summary>
    private static CommonSymbolStatus MapStatus(string? status) => status switch
    {
        "Trading" => CommonSymbolStatus.Trading,
        "Pending" => CommonSymbolStatus.PendingTrading,
        "Suspended" => CommonSymbolStatus.NotTrading,
        "Delisted" => CommonSymbolStatus.NotTrading,
        _ => CommonSymbolStatus.NotTrading,
    };

    /// <summary>
    /// Explicit interface member that hands callers to the inherited Initialize.
    /// </summary>
    Task IExchangeInfoService.Initialize(CancellationToken ct) => Initialize(ct);
}
