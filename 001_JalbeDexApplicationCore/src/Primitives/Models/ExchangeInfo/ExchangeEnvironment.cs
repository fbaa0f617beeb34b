/*
 * Models an exchange environment as a value object identified only by its Name. Equality, hashing
 * and the string conversion all read Name, so two instances built from the same string are
 * interchangeable in sets and dictionaries. DisplayName is worked out once in the constructor. A
 * frozen static table lists, for each CommonExchangeType, the environment names it allows, mostly
 * taken from each exchange client library's own environment objects. TigerX is in both Binance's
 * set and SpecialSet, and IsSpecial checks membership in SpecialSet.
 */
using System.Collections.Frozen;
using System.Text.Json.Serialization;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;

namespace JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
public sealed class ExchangeEnvironment : IEquatable<ExchangeEnvironment>
{
    /// <summary>
    /// DisplayName is ignored by both System.Text.Json and Newtonsoft, so only Name round-trips;
    /// the constructor rebuilds DisplayName on load.
    /// </summary>
    [JsonIgnore]
    [Newtonsoft.Json.JsonIgnore]
    public string DisplayName { get; } = string.Empty;

    public string Name { get; private set; } = string.Empty;

    /// <summary>
    /// Deserialization goes through this constructor with the "name" value, which is what keeps
    /// DisplayName filled after a load.
    /// </summary>
    [JsonConstructor]
    public ExchangeEnvironment(string name)
    {
        Name = name;
        // Only the first character is uppercased, so "live" becomes "Live" and "DemoTrading" stays
        // unchanged; an empty name throws here because name[0] does not exist.
        DisplayName = char.ToUpper(name[0])
            + name[1..];
    }

    #region Static Instances

    /// <summary>
    /// Static initializers run in textual order, so TigerX must stay above SpecialSet and
    /// SupportedEnvironments or both would capture null.
    /// </summary>
    public static ExchangeEnvironment TigerX { get; } = new("TigerX");

    private static HashSet<ExchangeEnvironment> SpecialSet { get; } = new()
    {
        TigerX
    };

    /// <summary>
    /// Lighter and Phemex use the literal "Live" rather than a library constant; the frozen
    /// dictionary's indexer throws for an exchange type not listed here.
    /// </summary>
    public static System.Collections.Frozen.FrozenDictionary<CommonExchangeType, HashSet<ExchangeEnvironment>> SupportedEnvironments { get; } = new Dictionary<CommonExchangeType, HashSet<ExchangeEnvironment>>
    {
        [CommonExchangeType.Binance] = new(){
            new(Binance.Net.BinanceEnvironment.Live.Name),
            new(Binance.Net.BinanceEnvironment.Demo.Name),
            TigerX
        },
        [CommonExchangeType.Bybit] = new()
        {
            new(Bybit.Net.BybitEnvironment.Live.Name),
            new(Bybit.Net.BybitEnvironment.DemoTrading.Name),
            new(Bybit.Net.BybitEnvironment.Kazakhstan.Name),
            new(Bybit.Net.BybitEnvironment.Georgia.Name),
            new(Bybit.Net.BybitEnvironment.Turkey.Name)
        },
        [CommonExchangeType.OKX] = new()
        {
            new(OKX.Net.OKXEnvironment.Live.Name),
            new(OKX.Net.OKXEnvironment.Europe.Name),
            new(OKX.Net.OKXEnvironment.Demo.Name)
        },
        [CommonExchangeType.Kucoin] = new()
        {
            new(Kucoin.Net.KucoinEnvironment.Live.Name)
        },
        [CommonExchangeType.Gate] = new()
        {
            new(GateIo.Net.GateIoEnvironment.Live.Name)
        },
        [CommonExchangeType.Bitget] = new()
        {
            new(Bitget.Net.BitgetEnvironment.Live.Name),
            new(Bitget.Net.BitgetEnvironment.DemoTrading.Name)
        },
        [CommonExchangeType.Mexc] = new()
        {
            new(Mexc.Net.MexcEnvironment.Live.Name)
        },
        [CommonExchangeType.HTX] = new()
        {
            new(HTX.Net.HTXEnvironment.Live.Name)
        },
        [CommonExchangeType.HyperLiquid] = new()
        {
            new(HyperLiquid.Net.HyperLiquidEnvironment.Live.Name)
        },
        [CommonExchangeType.Upbit] = new()
        {
            new(Upbit.Net.UpbitEnvironment.Live.Name)
        },
        [CommonExchangeType.BingX] = new()
        {
            new(BingX.Net.BingXEnvironment.Live.Name)
        },
        [CommonExchangeType.Aster] = new()
        {
            new(Aster.Net.AsterEnvironment.Live.Name)
        },
        [CommonExchangeType.Lighter] = new()
        {
            new("Live")
        },
        [CommonExchangeType.Bitmart] = new()
        {
            new(BitMart.Net.BitMartEnvironment.Live.Name)
        },
        [CommonExchangeType.Blofin] = new()
        {
            new(BloFin.Net.BloFinEnvironment.Live.Name)
        },
        [CommonExchangeType.Phemex] = new()
        {
            new("Live")
        },
        [CommonExchangeType.Kraken] = new()
        {
            new(Kraken.Net.KrakenEnvironment.Live.Name)
        },
        [CommonExchangeType.CryptoCom] = new()
        {
            new(CryptoCom.Net.CryptoComEnvironment.Live.Name)
        },
        [CommonExchangeType.Coinbase] = new()
        {
            new(Coinbase.Net.CoinbaseEnvironment.Live.Name)
        }
    }.ToFrozenDictionary();

    #endregion

    public bool IsSpecial()
    {
        // Since lookup is by Name, any instance named "TigerX" counts as special, not just the
        // static one.
        return SpecialSet.Contains(this);
    }

    #region Implicit Operator
    /// <summary>
    /// Yields Name rather than DisplayName wherever an environment is used as a string.
    /// </summary>
    public static implicit operator string(ExchangeEnvironment env)
    {
        return env.Name;
    }
    #endregion

    #region Equality Dunctions

    public bool Equals(ExchangeEnvironment? other)
    {
        if (other is null) return false;
        if (ReferenceEquals(this, other)) return true;
        // Ordinal, case-sensitive comparison, so "live" and "Live" are different environments.
        return Name == other.Name;
    }

    public override bool Equals(object? obj)
        => ReferenceEquals(this, obj) || obj is ExchangeEnvironment other && Equals(other);

    /// <summary>
    /// Hashes the same Name that Equals compares, so equal instances always share a hash.
    /// </summary>
    public override int GetHashCode() => Name.GetHashCode();
    #endregion
}
