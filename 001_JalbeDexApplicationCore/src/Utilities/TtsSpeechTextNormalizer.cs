/*
 * Rewrites screener alert text for Russian speech synthesis by running a fixed list of
 * case-insensitive regex substitutions over it, turning crypto tickers and names into Russian
 * spoken forms; other languages and blank text pass through unchanged.
 */
using System.Text.RegularExpressions;
using JalbeDex.ApplicationCore;
using JalbeDex.ApplicationCore.Localization.Enums;

namespace JalbeDex.ApplicationCore.Utilities;

/// <summary>
/// Нормализация текста для синтеза речи (TTS): подстановка русских названий криптовалют.
/// </summary>
public static class TtsSpeechTextNormalizer
{
    /// <summary>
    /// Приводит текст уведомления скринера к виду для озвучивания на русском языке интерфейса.
    /// </summary>
    public static string NormalizeScreenerAlertSpeech(string text, Language appLanguage)
    {
        // Null, empty or whitespace-only text is returned as given, so null stays null.
        if (appLanguage != Language.Russian || string.IsNullOrWhiteSpace(text))
        {
            return text;
        }

        // Pairs apply in array order, each to the previous result.
        foreach (var (pattern, replacement) in SpeechReplacements)
        {
            text = Regex.Replace(
                text,
                pattern,
                replacement,
                RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }

        return text;
    }

    /// <summary>
    /// The lookarounds reject a Latin letter on either side, so "BTCUSDT" stays intact while
    /// "BTC/USDT" matches; "mBTC" survives the earlier BTC rule because its "m" blocks that match.
    /// </summary>
    private static readonly (string Pattern, string Replacement)[] SpeechReplacements =
    [
        (@"(?<![A-Za-z])BTC(?![A-Za-z])", "Битка"),
        (@"(?<![A-Za-z])Bitcoin(?![A-Za-z])", "Битка"),
        (@"(?<![A-Za-z])mBTC(?![A-Za-z])", "эм Битка"),
        (@"(?<![A-Za-z])ETH(?![A-Za-z])", "Эфир"),
        (@"(?<![A-Za-z])Ethereum(?![A-Za-z])", "Эфир"),
        (@"(?<![A-Za-z])XRP(?![A-Za-z])", "Рябь"),
        (@"(?<![A-Za-z])Ripple(?![A-Za-z])", "Рябь"),
        (@"(?<![A-Za-z])BNB(?![A-Za-z])", "Бенбик"),
        (@"(?<![A-Za-z])BinanceCoin(?![A-Za-z])", "Бенбик"),
        (@"(?<![A-Za-z])DOGE(?![A-Za-z])", "Догик"),
        (@"(?<![A-Za-z])Dogecoin(?![A-Za-z])", "Догик"),
        (@"(?<![A-Za-z])ADA(?![A-Za-z])", "Кардик"),
        (@"(?<![A-Za-z])Cardano(?![A-Za-z])", "Кардик"),
        (@"(?<![A-Za-z])SOL(?![A-Za-z])", "Соляра"),
        (@"(?<![A-Za-z])Solana(?![A-Za-z])", "Соляра")
    ];
}
