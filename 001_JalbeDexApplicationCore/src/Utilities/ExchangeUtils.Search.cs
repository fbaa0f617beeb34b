using System;
using System.Collections.Generic;

namespace JalbeDex.ApplicationCore.Utilities;

/// <summary>
/// Symbol-search rules: keyboard transliteration, quote-asset fallbacks, numeric-prefix variants and the
/// HyperLiquid/Lighter symbol forms.
/// </summary>
public static partial class ExchangeUtils
{
    private const string LatinKeys = "qwertyuiop[]asdfghjkl;'zxcvbnm,.";
    private const string RussianKeys = "йцукенгшщзхъфывапролджэячсмитьбю";

    // Stable quotes a pair is looked up under when its own quote is missing, in this order.
    private static readonly string[] QuoteAssetFallbacks = ["USDT", "USDC", "USD"];

    // Multipliers exchanges put in front of low-priced bases ("1000PEPEUSDT").
    private static readonly string[] NumericPrefixes = ["1000", "10000", "100000", "1000000", "1M"];

    /// <summary>
    /// True when the text holds a letter of the Cyrillic block (U+0400-U+04FF), i.e. it was typed on the Russian layout.
    /// </summary>
    public static bool ContainsCyrillicChar(string? text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return false;
        }

        foreach (var c in text)
        {
            if (c is >= '\u0400' and <= '\u04FF')
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// What the same keys give on the Russian layout: "BTCUSDT" becomes "ИЕСГЫВЕ", so a search typed
    /// without switching the layout still finds the pair. Keys with no letter there stay as they are.
    /// </summary>
    public static string MapFromEnglishToRussianKeyboard(string text)
    {
        var result = new char[text.Length];
        for (var i = 0; i < text.Length; i++)
        {
            var c = text[i];
            var index = LatinKeys.IndexOf(char.ToLowerInvariant(c));
            result[i] = index < 0
                ? c
                : char.IsUpper(c) ? char.ToUpperInvariant(RussianKeys[index]) : RussianKeys[index];
        }

        return new string(result);
    }

    /// <summary>
    /// The same base under the other stable quotes: "BTCUSDT" gives "BTCUSDC", "BTCUSD". A symbol with
    /// none of these quotes gives nothing.
    /// </summary>
    public static IEnumerable<string> EnumerateQuoteAssetFallbacks(string symbol)
    {
        foreach (var quote in QuoteAssetFallbacks)
        {
            if (symbol.Length <= quote.Length || !symbol.EndsWith(quote, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            var baseAsset = symbol[..^quote.Length];
            foreach (var other in QuoteAssetFallbacks)
            {
                if (other != quote)
                {
                    yield return baseAsset + other;
                }
            }

            yield break;
        }
    }

    /// <summary>
    /// The symbol with its multiplier prefix taken off ("1000PEPEUSDT" gives "PEPEUSDT"), or, when it
    /// has none, with each multiplier put in front ("PEPEUSDT" gives "1000PEPEUSDT", ...).
    /// </summary>
    public static IEnumerable<string> EnumerateNumericPrefixVariants(string symbol)
    {
        for (var i = NumericPrefixes.Length - 1; i >= 0; i--)
        {
            var prefix = NumericPrefixes[i];
            if (symbol.Length > prefix.Length && symbol.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                yield return symbol[prefix.Length..];
                yield break;
            }
        }

        foreach (var prefix in NumericPrefixes)
        {
            yield return prefix + symbol;
        }
    }

    /// <summary>
    /// HyperLiquid quotes in USDC: a USDT-quoted linking symbol is looked up as its USDC pair
    /// ("BTCUSDT" gives "BTCUSDC"); the reverse of CurrencyPair.GetLinkingSymbol.
    /// </summary>
    public static string GetHyperLiquidSymbol(this string symbol) => ToUsdcQuote(symbol);

    /// <summary>
    /// Lighter quotes in USDC, as HyperLiquid: "BTCUSDT" gives "BTCUSDC".
    /// </summary>
    public static string GetLighterSymbol(this string symbol) => ToUsdcQuote(symbol);

    private static string ToUsdcQuote(string symbol) =>
        symbol.EndsWith("USDT", StringComparison.Ordinal) ? symbol[..^4] + "USDC" : symbol;
}
