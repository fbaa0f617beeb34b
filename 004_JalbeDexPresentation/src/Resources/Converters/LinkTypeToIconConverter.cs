/*
 * Picks the icon resource for a link type from the application resources; lookup failures and
 * non-LinkType input leave the binding target unchanged through Binding.DoNothing.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace JalbeDex.Presentation.Resources.Converters
{
    public class LinkTypeToIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is LinkType alertType)
            {
                // Only Auto has its own icon; every other link type, including None, uses the
                // plain link icon.
                var resourceKey = alertType switch
                {
                    LinkType.None => "SvgDgLink",
                    LinkType.LinkAuto => "SvgDgAutoLink",
                    _ => "SvgDgLink"
                };

                if (resourceKey == null)
                {
                    return Binding.DoNothing;
                }

                try
                {
                    // FindResource searches the application resources and throws
                    // ResourceReferenceKeyNotFoundException for a missing key, which is caught so
                    // a missing icon keeps the previous value instead of failing the binding.
                    return Application.Current.FindResource(resourceKey);
                }
                catch (ResourceReferenceKeyNotFoundException)
                {
                    return Binding.DoNothing;
                }
            }
            // Null and values of other types also return DoNothing.
            return Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
