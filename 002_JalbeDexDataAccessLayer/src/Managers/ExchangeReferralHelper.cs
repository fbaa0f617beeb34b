/*
 * Looks up a referral code for an exchange and market type from a fixed table, returning null for
 * pairs not listed. All three Get overloads build an ExchangeMarketKey and funnel into the
 * key-based one. When an exchange has a registered transformation, currently only Binance, the
 * stored code gets a separator and random characters appended up to 36 characters, so repeated
 * calls can return different strings.
 */
using System.Collections.Frozen;
using System.Security.Cryptography;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;

namespace JalbeDex.DataAccessLayer.Managers;

public static class ExchangeReferralHelper
{
    /// <summary>
    /// Built once and frozen for fast read-only lookups; Bybit, OKX and Kucoin map spot and futures
    /// to the same code.
    /// </summary>
    private static readonly FrozenDictionary<ExchangeMarketKey, string> ReferralCodes = new Dictionary<ExchangeMarketKey, string>
    {
        [new(CommonExchangeType.Binance, MarketType.Spot)] = EncodingConstants.BinanceRefCode,
        [new(CommonExchangeType.Binance, MarketType.Futures)] = EncodingConstants.BinanceFuturesRefCode,

        [new(CommonExchangeType.Bybit, MarketType.Spot)] = EncodingConstants.BybitRefCode,
        [new(CommonExchangeType.Bybit, MarketType.Futures)] = EncodingConstants.BybitRefCode,

        [new(CommonExchangeType.OKX, MarketType.Spot)] = EncodingConstants.OkxRefCode,
        [new(CommonExchangeType.OKX, MarketType.Futures)] = EncodingConstants.OkxRefCode,

        [new(CommonExchangeType.Kucoin, MarketType.Spot)] = EncodingConstants.KucoinRefCode,
        [new(CommonExchangeType.Kucoin, MarketType.Futures)] = EncodingConstants.KucoinRefCode
    }.ToFrozenDictionary();

    /// <summary>
    /// Keyed by exchange alone, so the Binance transformation applies to both its spot and futures
    /// codes.
    /// </summary>
    private static readonly FrozenDictionary<CommonExchangeType, Func<string, string>> Transformations = new Dictionary<CommonExchangeType, Func<string, string>>
    {
        [CommonExchangeType.Binance] = code => GenerateSuffix(code, EncodingConstants.OkxPrefix, 36,
            EncodingConstants.CodeChars)
    }.ToFrozenDictionary();

    public static string? Get(CommonExchangeType exchangeType, MarketType marketType)
    {
        return Get(new ExchangeMarketKey(exchangeType, marketType));
    }

    public static string? Get(CurrencyPair currencyPair)
    {
        return Get(new ExchangeMarketKey(currencyPair.ExchangeType, currencyPair.MarketType));
    }

    public static string? Get(ExchangeMarketKey exchangeMarketKey)
    {
        // Unlisted pairs return null before any transformation runs.
        if (!ReferralCodes.TryGetValue(exchangeMarketKey, out var code))
        {
            return null;
        }

        return Transformations.TryGetValue(exchangeMarketKey.ExchangeType, out var transform)
            ? transform(code)
            : code;
    }

    private static string GenerateSuffix(string prefix, string separator, int totalLength, string chars)
    {
        var current = prefix + separator;
        // Example: if prefix plus separator is 20 characters, 16 random ones are added; at 36 or
        // more it is returned unchanged, never truncated.
        return current.Length >= totalLength
            ? current
            : current + Random(totalLength - current.Length, chars);
    }

    private static string Random(int length, string chars)
    {
        var result = new char[length];

        for (var i = 0; i < length; i++)
        {
            // The upper bound is exclusive, so every index of chars can be picked.
            result[i] = chars[RandomNumberGenerator.GetInt32(0, chars.Length)];
        }

        return new string(result);
    }
}
