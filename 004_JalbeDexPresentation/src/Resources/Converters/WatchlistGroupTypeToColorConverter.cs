/*
 * Colours a watchlist entry by its group: Group1 to Group5 each map to a fixed named brush. None,
 * undefined enum values and non-enum input all give Transparent, so ungrouped entries show no
 * colour.
 */
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

using JalbeDex.ApplicationCore.Primitives.Enums.Watchlist;

namespace JalbeDex.Presentation.Resources.Converters;

public class WatchlistGroupTypeToColorConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is WatchlistGroupType groupType)
            return groupType switch
            {
                WatchlistGroupType.None => Brushes.Transparent,
                WatchlistGroupType.Group1 => Brushes.Firebrick,
                WatchlistGroupType.Group2 => Brushes.ForestGreen,
                WatchlistGroupType.Group3 => Brushes.DarkCyan,
                WatchlistGroupType.Group4 => Brushes.SandyBrown,
                WatchlistGroupType.Group5 => Brushes.Purple,
                _ => Brushes.Transparent
            };

        return Brushes.Transparent;
    }

    /// <summary>
    /// Throws NotSupportedException, so this converter works only in one-way bindings.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
