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
            // Some colour names map to a different brush, such as Lavender to SlateBlue,
            // PaleVioletRed to MediumVioletRed, LightGreen to LimeGreen and SkyBlue to
            // DeepSkyBlue; changing a brush here changes how that link type looks.
            return alertType switch
            {
                LinkType.Unknown => Brushes.Transparent,
                LinkType.Red => Brushes.Firebrick,
                LinkType.Green => Brushes.ForestGreen,
                LinkType.Blue => Brushes.MediumBlue,
                LinkType.Yellow => Brushes.Yellow,
                LinkType.Purple => Brushes.Purple,
                LinkType.Crimson => Brushes.Crimson,
                LinkType.LightGreen => Brushes.LimeGreen,
                LinkType.DarkCyan => Brushes.DarkCyan,
                LinkType.SandyBrown => Brushes.SandyBrown,
                LinkType.HotPink => Brushes.HotPink,
                LinkType.Chocolate => Brushes.Chocolate,
                LinkType.Aquamarine => Brushes.MediumAquamarine,
                LinkType.Lavender => Brushes.SlateBlue,
                LinkType.Fuchsia => Brushes.Fuchsia,
                LinkType.Navy => Brushes.Navy,
                LinkType.OrangeRed => Brushes.OrangeRed,
                LinkType.SkyBlue => Brushes.DeepSkyBlue,
                LinkType.Gold => Brushes.Gold,
                LinkType.PaleVioletRed => Brushes.MediumVioletRed,
                LinkType.DarkOliveGreen => Brushes.DarkOliveGreen,
                _ => Brushes.Transparent
            };
        }

        // Values that are not a LinkType, and link types not listed, such as Auto, are transparent
        // rather than causing an error.
        return Brushes.Transparent;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
