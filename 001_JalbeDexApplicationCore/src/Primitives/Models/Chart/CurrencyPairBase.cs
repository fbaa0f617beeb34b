using System;
using Newtonsoft.Json;
using System.Text.Json.Serialization;
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Localization.Notifications;
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;

namespace JalbeDex.ApplicationCore.Primitives.Models.Chart;

/// <summary>
/// Represents a cryptocurrency trading pair.
/// This is a base model for both connected currencies and charts
/// </summary>
public class CurrencyPairBase : NotifyPropertyChangedBase
{
    /// <summary>
    /// Caches the key built from init-only properties, which cannot change once set; it is not
    /// serialized and is rebuilt on first use.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    private CurrencyPairKey? _key;

    /// <summary>
    /// Gets or sets the type of the market (e.g., Futures, Spot).
    /// </summary>
    public required MarketType MarketType { get; init; }

    /// <summary>
    /// Gets or sets the type of the exchange.
    /// </summary>
    public required CommonExchangeType ExchangeType { get; init; }

    /// <summary>
    /// Gets or sets the symbol of the cryptocurrency pair (e.g., BTCUSDT).
    /// </summary>
    public required string Symbol { get; init; }

    /// <inheritdoc />
    public override bool Equals(object? obj)
    {
        if (obj is not CurrencyPairBase pair)
            return false;

        // Uses the operator, so equality compares market, exchange and the symbol regardless of
        // letter case.
        return this == pair;
    }

    public static bool operator ==(CurrencyPairBase? cpb, CurrencyPairBase? cpb2)
    {
        // A reference check comes first, which makes two nulls equal and skips building the key
        // for the same instance.
        if (ReferenceEquals(cpb, cpb2))
            return true;

        if (cpb is null || cpb2 is null)
            return false;

        // Symbols are compared in lower case, so "BTCUSDT" and "btcusdt" on the same exchange and
        // market are equal.
        return cpb.ToCurrencyPairKey.Equals(cpb2.ToCurrencyPairKey);
    }

    public static bool operator !=(CurrencyPairBase? cpb, CurrencyPairBase? cpb2)
    {
        return !(cpb == cpb2);
    }

    [Newtonsoft.Json.JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    public CurrencyPairKey ToCurrencyPairKey
    {
        get => _key ??= new CurrencyPairKey(
            Symbol: Symbol.ToLowerInvariant(),
            ExchangeType: ExchangeType,
            MarketType: MarketType
        );
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Hashes the same lower-cased symbol that equality uses, so equal pairs always get equal
        // hash codes.
        return HashCode.Combine(MarketType, ExchangeType, Symbol.ToLowerInvariant());
    }
}
