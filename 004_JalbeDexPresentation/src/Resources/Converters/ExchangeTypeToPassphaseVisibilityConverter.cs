using System.Globalization;
using System.Windows;
using System.Windows.Data;

using JalbeDex.ApplicationCore.Primitives.Enums.Trade;

namespace JalbeDex.Presentation.Resources.Converters;

/// <summary>
/// Converts a <see cref="CommonExchangeType"/> value to a <see cref="Visibility"/> setting
/// for UI elements that depend on the exchange’s passphrase availability.
/// </summary>
public class ExchangeTypeToPassPhaseVisibilityConverter : IValueConverter
{
    /// <summary>
    /// Only the exchanges listed below show the passphrase field; every other exchange collapses
    /// it, so it takes no layout space.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Non-exchange values leave the current visibility untouched.
        if (value is not CommonExchangeType commonExchangeType)
            return Binding.DoNothing;

        return commonExchangeType switch
        {
            CommonExchangeType.OKX => Visibility.Visible,
            CommonExchangeType.Kucoin => Visibility.Visible,
            CommonExchangeType.Bitget => Visibility.Visible,
            CommonExchangeType.Blofin => Visibility.Visible,
            _ => Visibility.Collapsed
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
