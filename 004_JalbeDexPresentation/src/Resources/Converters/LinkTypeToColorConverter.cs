/*
 * Gives each chart link type its own fixed brush, so items sharing a link type draw in the same
 * color; the result is a Brushes constant, not a resource lookup, and the mapping runs one way.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace JalbeDex.Presentation.Resources.Converters;

public class LinkTypeToColorConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is LinkType alertType)
        {
            // Link1 through Link20 each map to a distinct named color; adding a new numbered link
            // type needs a new arm here, or it falls through to the discard.
            return alertType switch
            {
                LinkType.None => Brushes.Transparent,
                LinkType.Link1 => Brushes.Firebrick,
                LinkType.Link2 => Brushes.ForestGreen,
                LinkType.Link3 => Brushes.MediumBlue,
                LinkType.Link4 => Brushes.Yellow,
                LinkType.Link5 => Brushes.Purple,
                LinkType.Link6 => Brushes.Crimson,
                LinkType.Link7 => Brushes.LimeGreen,
                LinkType.Link8 => Brushes.DarkCyan,
                LinkType.Link9 => Brushes.SandyBrown,
                LinkType.Link10 => Brushes.HotPink,
                LinkType.Link11 => Brushes.Chocolate,
                LinkType.Link12 => Brushes.MediumAquamarine,
                LinkType.Link13 => Brushes.SlateBlue,
                LinkType.Link14 => Brushes.Fuchsia,
                LinkType.Link15 => Brushes.Navy,
                LinkType.Link16 => Brushes.OrangeRed,
                LinkType.Link17 => Brushes.DeepSkyBlue,
                LinkType.Link18 => Brushes.Gold,
                LinkType.Link19 => Brushes.MediumVioletRed,
                LinkType.Link20 => Brushes.DarkOliveGreen,
                _ => Brushes.Transparent
            };
        }

        // Values that are not a LinkType, and link types not listed, such as LinkAuto, are transparent
        // rather than causing an error.
        return Brushes.Transparent;
    }

    /// <summary>
    /// Colors cannot be turned back into link types, so any two-way binding through this converter
    /// throws.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
