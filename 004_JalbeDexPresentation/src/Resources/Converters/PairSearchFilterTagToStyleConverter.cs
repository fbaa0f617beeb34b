/*
 * Picks the button style for a pair-search filter tag. The market-type tags Spot and Futures share
 * one style, every listed exchange tag shares another, and all remaining tag values get the
 * no-filter style. Styles are looked up by key from the application resources on each conversion.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;

using JalbeDex.ApplicationCore.Primitives.Enums.Application;

namespace JalbeDex.Presentation.Resources.Converters;

/// <summary>
/// Converts a <see cref="PairSearchFilterTag"/> value to the corresponding WPF style
/// used for <see cref="System.Windows.Controls.Button"/> filter tags.
/// </summary>
public class PairSearchFilterTagToStyleConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not PairSearchFilterTag pairSearchFilterTag)
            return Binding.DoNothing;

        // FindResource throws when a key is missing, and the ?? throw catches a resource under
        // that key that is not a Style. A broken resource dictionary therefore surfaces as an
        // exception during binding rather than as an unstyled button. A new exchange tag not added
        // to the middle arm falls to the no-filter style.
        return pairSearchFilterTag switch
        {
            PairSearchFilterTag.Spot or PairSearchFilterTag.Futures =>
                Application.Current.FindResource("MiscFilterTagMarketTypeButton") as Style ?? throw new InvalidOperationException(),

            PairSearchFilterTag.Binance or
                PairSearchFilterTag.Bybit or
                PairSearchFilterTag.Okx or
                PairSearchFilterTag.Kucoin or
                PairSearchFilterTag.Gate or
                PairSearchFilterTag.Bitget or
                PairSearchFilterTag.Mexc or
                PairSearchFilterTag.Htx or
                PairSearchFilterTag.Hyperliquid or
                PairSearchFilterTag.Upbit or
                PairSearchFilterTag.Bingx or
                PairSearchFilterTag.Aster or
                PairSearchFilterTag.Lighter or
                PairSearchFilterTag.Bitmart or
                PairSearchFilterTag.CryptoCom or
                PairSearchFilterTag.Coinbase or
                PairSearchFilterTag.Kraken or
                PairSearchFilterTag.Blofin or
                PairSearchFilterTag.Phemex =>
                Application.Current.FindResource("MiscFilterTagExchangeTypeButton") as Style ?? throw new InvalidOperationException(),

            _ => Application.Current.FindResource("MiscNoFilterTagButton") as Style ?? throw new InvalidOperationException()
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
