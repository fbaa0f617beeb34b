/*
 * Turns an exchange identifier into its logo image resource for display, and turns a logo resource
 * key string back into the exchange. The same set of keys is written twice, once in each switch.
 * Adding an exchange or renaming a key therefore means editing both switches and the resource
 * dictionary together. Input of the wrong type returns Binding.DoNothing, which leaves the target
 * or source as it was.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

using JalbeDex.ApplicationCore.Primitives.Enums.Trade;

namespace JalbeDex.Presentation.Resources.Converters;

/// <summary>
/// Converts a <see cref="CommonExchangeType"/> value to a corresponding <see cref="DrawingImage"/>
/// for use in binding scenarios.
/// </summary>
public class ExchangeTypeToIconConverter : IValueConverter
{
    /// <summary>
    /// Converts a <see cref="CommonExchangeType"/> to a <see cref="DrawingImage"/>.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not CommonExchangeType commonExchangeType)
            return Binding.DoNothing;

        // Keys carry the icon's pixel size in their names, and it differs per exchange (Kucoin
        // 128, Bitget 200, Aster 36), so the key text must match the resource exactly. An enum
        // value with no arm throws ArgumentOutOfRangeException during binding rather than showing
        // nothing.
        string resourceKey = commonExchangeType switch
        {
            CommonExchangeType.Binance => "Binance64x64Icon",
            CommonExchangeType.Bybit => "Bybit64x64Icon",
            CommonExchangeType.OKX => "Okx64x64Icon",
            CommonExchangeType.Kucoin => "Kucoin128x128Icon",
            CommonExchangeType.Gate => "Gate64x64Icon",
            CommonExchangeType.Bitget => "Bitget200x200Icon",
            CommonExchangeType.Mexc => "Mexc64x64Icon",
            CommonExchangeType.HTX => "Htx64x64Icon",
            CommonExchangeType.HyperLiquid => "HyperLiquid64x64Icon",
            CommonExchangeType.Upbit => "Upbit64x64Icon",
            CommonExchangeType.BingX => "BingX64x64Icon",
            CommonExchangeType.Aster => "Aster36x36Icon",
            CommonExchangeType.Lighter => "Lighter64x64Icon",
            CommonExchangeType.Bitmart => "Bitmart64x64Icon",
            CommonExchangeType.Blofin => "Blofin64x64Icon",
            CommonExchangeType.Phemex => "Phemex64x64Icon",
            CommonExchangeType.CryptoCom => "CryptoCom64x64Icon",
            CommonExchangeType.Coinbase => "Coinbase64x64Icon",
            CommonExchangeType.Kraken => "Kraken64x64Icon",

            _ => throw new ArgumentOutOfRangeException()
        };

        // TryFindResource searches from the application level and returns null for a missing key,
        // so an absent resource, or one that is not a DrawingImage, results in DoNothing instead
        // of an exception.
        if (Application.Current.TryFindResource(resourceKey) is DrawingImage drawingImage)
            return drawingImage;

        return Binding.DoNothing;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Expects a resource key string; any other value type gives DoNothing, and a string not in
        // the table throws NotImplementedException.
        if (value is not string resourceKey)
            return Binding.DoNothing;

        return resourceKey switch
        {
            "Binance64x64Icon" => CommonExchangeType.Binance,
            "Bybit64x64Icon" => CommonExchangeType.Bybit,
            "Okx64x64Icon" => CommonExchangeType.OKX,
            "Kucoin128x128Icon" => CommonExchangeType.Kucoin,
            "Gate64x64Icon" => CommonExchangeType.Gate,
            "Bitget200x200Icon" => CommonExchangeType.Bitget,
            "Mexc64x64Icon" => CommonExchangeType.Mexc,
            "Htx64x64Icon" => CommonExchangeType.HTX,
            "HyperLiquid64x64Icon" => CommonExchangeType.HyperLiquid,
            "Upbit64x64Icon" => CommonExchangeType.Upbit,
            "BingX64x64Icon" => CommonExchangeType.BingX,
            "Aster36x36Icon" => CommonExchangeType.Aster,
            "Lighter64x64Icon" => CommonExchangeType.Lighter,
            "Bitmart64x64Icon" => CommonExchangeType.Bitmart,
            "Blofin64x64Icon" => CommonExchangeType.Blofin,
            "Phemex64x64Icon" => CommonExchangeType.Phemex,
            "CryptoCom64x64Icon" => CommonExchangeType.CryptoCom,
            "Coinbase64x64Icon" => CommonExchangeType.Coinbase,
            "Kraken64x64Icon" => CommonExchangeType.Kraken,

            _ => throw new NotImplementedException()
        };
    }
}
