using System;
using System.Globalization;

namespace JalbeDex.ApplicationCore.Utilities;
public static class ColorUtilities
{
    public static string ValidateHexString(string hexString)
    {
        if (hexString.StartsWith('#') && hexString.Length == 7)
        {
            return hexString;
        }
        else if (hexString.StartsWith('#') && hexString.Length == 9)
        {
            // A nine-character value is read as #AARRGGBB: the alpha pair is dropped, so
            // "#80FF0000" becomes "#FF0000".
            return "#" + hexString.Substring(3, 6);
        }
        // Any other shape falls back to white; a null argument throws on StartsWith instead.
        return "#FFFFFF";
    }

    public static string GetHexStringWithAlpha(string hexString, byte alpha)
    {
        if (!string.IsNullOrEmpty(hexString) && hexString.StartsWith('#'))
        {
            if (hexString.Length == 7)
            {
                // The result is always #AARRGGBB; alpha 128 with "#FF0000" gives "#80FF0000".
                return "#" + ByteToHexAlpha(alpha) + hexString[1..];
            }
            else if (hexString.Length == 9)
            {
                // An existing alpha pair is replaced, not combined with the new one.
                return "#" + ByteToHexAlpha(alpha) + hexString[3..];
            }
        }
        return "#FFFFFF";
    }

    public static string ByteToHexAlpha(byte alphaValue)
    {
        return alphaValue.ToString("X2"); // Converts to hexadecimal string
    }

    public static double HexAlphaToDouble(string hexAlpha)
    {
        if (string.IsNullOrEmpty(hexAlpha) || hexAlpha.Length != 9)
        {
            return 1; // Default to 1 if the hexAlpha string is invalid
        }

        // Only the two characters after '#' are kept, so the value must be in #AARRGGBB form.
        hexAlpha = hexAlpha.AsSpan(1, 2).ToString();

        // Non-hex alpha characters make Parse throw rather than fall back to 1.
        byte alphaByte = byte.Parse(hexAlpha, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        // For example "80" is 128, and 128 / 255.0 is about 0.502.
        return alphaByte / 255.0;
    }

    public static string DoubleToHexAlpha(double alphaValue)
    {
        // Ensure the alpha value is between 0 and 1
        if (alphaValue < 0) alphaValue = 0;
        if (alphaValue > 1) alphaValue = 1;

        // Convert the double to a byte (0 to 255)
        byte alphaByte = (byte)Math.Round(alphaValue * 255);

        // Convert the byte to a two-digit hexadecimal string
        return alphaByte.ToString("X2"); // "X2" ensures uppercase and two digits
    }

    public static double GetBrightness(string hex)
    {
        // Normalising first means invalid input is measured as white, giving 255.
        hex = ValidateHexString(hex);
        int r, g, b;

        hex = hex[1..];

        r = int.Parse(hex[..2], NumberStyles.HexNumber);
        g = int.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
        b = int.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);

        // Weighted luma on the 0 to 255 scale; pure red "#FF0000" gives 0.299 × 255, about 76.2.
        return (0.299 * r) + (0.587 * g) + (0.114 * b);
    }

    public static double GetBrightnessModifier(double value, double minThreshold = 40, double maxThreshold = 240, double maxModifier = 2)
    {
        if (value <= minThreshold)
        {
            return 1; // Value is below or equal to the minThreshold, no adjustment
        }

        if (value >= maxThreshold)
        {
            return maxModifier; // Value exceeds the maxThreshold, cap at maxModifier
        }

        // Scale the value between minThreshold and maxThreshold to a range of 1 to maxModifier
        double normalizedValue = (value - minThreshold) / (maxThreshold - minThreshold);
        // With the defaults, a value of 140 is halfway, giving 1 + 0.5 × 1 = 1.5.
        return 1 + (normalizedValue * (maxModifier - 1));
    }

    public static double GetModifiedOpacity(double baseValue, double modValue)
    {
        // The product is capped at 1 but has no lower bound.
        return (baseValue * modValue) < 1 ? (baseValue * modValue) : 1;
    }
}
