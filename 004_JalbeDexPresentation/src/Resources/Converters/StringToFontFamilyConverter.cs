/*
 * Binds a font family name to a FontFamily and back. Non-string, null or whitespace-only input,
 * and any name whose FontFamily construction throws, fall back to Segoe UI. Names are trimmed
 * first, so " Arial " becomes Arial.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace JalbeDex.Presentation.Resources.Converters;

/// <summary>
/// Converts a string (font family name) to a <see cref="FontFamily"/> object.
/// </summary>
public class StringToFontFamilyConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not string fontFamilyName || string.IsNullOrWhiteSpace(fontFamilyName))
        {
            return new FontFamily("Segoe UI");
        }

        try
        {
            return new FontFamily(fontFamilyName.Trim());
        }
        catch
        {
            return new FontFamily("Segoe UI");
        }
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not FontFamily fontFamily)
            return Binding.DoNothing;

        // Returns the family's Source string, or an empty string if Source is null.
        return fontFamily.Source ?? string.Empty;
    }
}
