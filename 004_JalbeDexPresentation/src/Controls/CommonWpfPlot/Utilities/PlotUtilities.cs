/*
 * Holds static helpers that turn trading data into plot colors, numbers and label strings, plus
 * SkiaSharp routines that draw rows, rounded rectangles, lines and text on a canvas. PlotUtilities
 * builds its strings in pooled StringBuilders, renting one per call and returning it in a finally
 * block, and derives position figures from an entry price and a (Min, Max) price pair.
 * RendererUtilities draws text from per-style dictionaries of SKTextBlob keyed by the text alone;
 * the static constructor and the Clear methods seed each dictionary with an empty-string entry.
 * Measuring and blob creation share one fallback path that finds a typeface for the first code
 * point the paint's typeface lacks.
 */
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
using ScottPlot;
using SkiaSharp;
using System;
using System.Collections.Generic;
using static JalbeDex.ApplicationCore.Helpers.StringBuilderPool;
using static JalbeDex.ApplicationCore.Localization.Services.L;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Screener;
using System.Globalization;

namespace JalbeDex.Presentation.Controls.CommonWpfPlot.Utilities;

/// <summary>
/// Утилиты для работы с графиками и торговыми данными. Предоставляет методы для расчета позиций и формирования текстов для графиков.
/// </summary>
public static partial class PlotUtilities
{
    public static double EdgeValue = 100;

    public static double RowSize = 1;

    public static float SpanMultiplier = 13.4f;

    #region Helpers

    /// <summary>
    /// The caller's alpha replaces whatever alpha the hex string carries; the string is normalized
    /// by ValidateHexString before it is parsed.
    /// </summary>
    public static Color ConvertToPlotColor(this string hexString, double alpha)
    {
        string hex = ColorUtilities.ValidateHexString(hexString);
        var baseColor = Color.FromHex(hex);
        return baseColor.WithAlpha(alpha);
    }

    /// <summary>
    /// Alpha is read from the original, unvalidated string by HexAlphaToDouble, while the color
    /// channels come from the validated form.
    /// </summary>
    public static Color ConvertToPlotColor(this string hexString)
    {
        string hex = ColorUtilities.ValidateHexString(hexString);
        var baseColor = Color.FromHex(hex);
        return baseColor.WithAlpha(ColorUtilities.HexAlphaToDouble(hexString));
    }

    /// <summary>
    /// Notional value is entry price times absolute quantity, rounded with Math.Round's default
    /// to-even rule: entry 1.2345 and quantity -10 give 12.345, which rounds to 12.34.
    /// </summary>
    public static decimal CalculatePositionFiat(Position position) => Math.Round(position.EntryPrice * Math.Abs(position.Quantity), 2);
    /// <summary>
    /// Рассчитать абсолютную прибыль позиции в валюте.
    /// </summary>
    public static decimal CalculatePositionProfit(Position position, (decimal Min, decimal Max) extremeValues)
    {
        // A long position is valued at the range maximum and any other side at the minimum, so the
        // result is the best excursion seen for that side.
        decimal currentPrice = position.RealPositionSide == RealPositionSide.Long
            ? extremeValues.Max
            : extremeValues.Min;
        decimal priceDifference = currentPrice - position.EntryPrice;
        // The sign flip makes a favourable move positive for both sides. A long entered at 100
        // with Max 110 and quantity -2 gives 10 × 2 × 1 = 20. A short entered at 100 with Min 90
        // and quantity 2 gives -10 × 2 × -1 = 20.
        return priceDifference * Math.Abs(position.Quantity) * (position.RealPositionSide == RealPositionSide.Long ? 1 : -1);
    }

    /// <summary>
    /// Рассчитать относительное изменение позиции.
    /// </summary>
    public static decimal CalculatePositionChange(Position position, (decimal Min, decimal Max) extremeValues)
    {
        decimal currentPrice = position.RealPositionSide == RealPositionSide.Long
            ? extremeValues.Max
            : extremeValues.Min;
        // The result is a fraction, not a percent: a long entered at 100 with Max 110 gives 0.1.
        // An entry price of zero or below returns zero instead of dividing.
        return position.EntryPrice > decimal.Zero
            ? (currentPrice - position.EntryPrice) / position.EntryPrice * (position.RealPositionSide == RealPositionSide.Long ? 1 : -1)
            : decimal.Zero;
    }

    /// <summary>
    /// GetDensityText indexes this map directly, so a market type other than these two throws
    /// KeyNotFoundException.
    /// </summary>
    private static Dictionary<MarketType, char> marketTypeLetters = new()
    {
        {MarketType.Spot, 'S' },
        {MarketType.Futures, 'F' },
    };

    #endregion

    #region Plot texts

    /// <summary>
    /// Получить текст количества для графика.
    /// </summary>
    public static string GetQuantityText(decimal quantity, bool isThousandsReduced, int fraction = 4)
    {
        // The builder comes from a shared pool. The string is taken before the finally block hands
        // the builder back, and the return also happens if formatting throws.
        var sb = Rent();
        try
        {
            AppendQuantityText(quantity, isThousandsReduced, sb, fraction);
            return sb.ToString();
        }
        finally
        {
            Return(sb);
        }
    }

    /// <summary>
    /// Объём в $ (quantity) или в монетах (quantity / price), в зависимости от флага.
    /// </summary>
    public static string GetQuantityText(
        decimal quantity,
        bool isThousandsReduced,
        decimal price,
        bool useDollarMode)
    {
        if (useDollarMode)
        {
            // Dollar mode prints the amount as given with two fraction digits. Coin mode divides
            // by price and keeps four digits: quantity 500 at price 25 gives 20.
            return GetQuantityText(quantity, isThousandsReduced, 2);
        }
        else
        {
            // A zero or negative price prints zero coins rather than dividing by it.
            return price > decimal.Zero
                ? GetQuantityText(quantity / price, isThousandsReduced, 4)
                : GetQuantityText(decimal.Zero, isThousandsReduced, 4);
        }
    }


    /// <summary>
    /// Получить отрицательный текст количества для графика.
    /// </summary>
    public static string GetNegativeQuantityText(decimal quantity, bool isThousandsReduced, int fraction = 4)
    {
        var sb = Rent();
        try
        {
            // The minus sign is written before the quantity's own text, so the caller passes the
            // magnitude.
            sb.Append('-');
            AppendQuantityText(quantity, isThousandsReduced, sb, fraction);
            return sb.ToString();
        }
        finally
        {
            Return(sb);
        }
    }

    public static string GetDensityText(ScreenerUpdate screenerUpdate, int fraction = 4)
    {
        var sb = Rent();
        try
        {
            // The label reads market letter, space, display symbol, space, then the price-level
            // volume with thousands reduction always on.
            sb.Append(marketTypeLetters[screenerUpdate.CurrencyPair.MarketType]);
            sb.Append(' ');
            sb.Append(screenerUpdate.CurrencyPair.DisplaySymbol);
            sb.Append(' ');
            AppendQuantityText(screenerUpdate.PriceLevelVolume, isThousandsReduced: true, sb, fraction);
            return sb.ToString();
        }
        finally
        {
            Return(sb);
        }
    }

    public static string GetCombinedOrdersText(int count)
    {
        var sb = Rent();
        // The localizer instance is read before the try, so the wording follows the current
        // L.Instance at call time.
        var l = Instance;
        try
        {
            sb.Append(count);
            sb.Append(' ');
            sb.Append(l.OrdersText);
            return sb.ToString();
        }
        finally
        {
            Return(sb);
        }
    }

    /// <summary>
    /// Получить текст цены. Если включено сокращение нулей, ведущие нули дробной части сворачиваются в запись вида 0.0{n}.
    /// </summary>
    public static string GetPriceText(decimal price, bool isZeroReductionEnabled, int reductionFrom)
    {
        // Prices of 0.001 and above, or any price with reduction disabled, use the plain
        // invariant-culture text.
        if (!isZeroReductionEnabled || price >= 0.001m)
            return price.ToString(CultureInfo.InvariantCulture);
        // The price is formatted into a 32-char stack buffer to avoid an allocation; if it does
        // not fit, TryFormat fails and the plain ToString result is used.
        Span<char> formatResult = stackalloc char[32];
        if (!price.TryFormat(formatResult, out var formatCharsWritten, default, CultureInfo.InvariantCulture))
            return price.ToString(CultureInfo.InvariantCulture);
        var all = formatResult[..formatCharsWritten];
        var dotIndex = all.IndexOf('.');
        if (dotIndex < 0) 
            return new string(all);
        // Trace for 0.00001234 with reductionFrom 3: the text "0.00001234" has the dot at 1, 8
        // decimals and 4 leading zeros, so 4 digits remain.
        var decimalsCount = formatCharsWritten - dotIndex - 1;
        var zeroCount = 0;
        for (var i = dotIndex + 1; i < formatCharsWritten; i++)
        {
            if (all[i] != '0') 
                break;
            zeroCount++;
        }
        // Fewer leading zeros than reductionFrom leaves the text unchanged.
        if (zeroCount < reductionFrom) 
            return new string(all);
        var remainingCount = decimalsCount - zeroCount;
        // When every decimal is zero, for example 0.0000 kept with its scale, only the part before
        // the dot is returned, here "0".
        if (remainingCount <= 0)
            return new string(all[..dotIndex]);
        var tail = all.Slice(dotIndex + 1 + zeroCount, remainingCount);
        // The tripled braces emit literal braces around the count, so the trace above yields
        // "0.0{4}1234".
        return $"0.0{{{zeroCount}}}{new string(tail)}";
    }

    #endregion
}

/// <summary>
/// Утилиты для отрисовки на графиках средствами SkiaSharp.
/// </summary>
public static class RendererUtilities
{
    #region Plot mechanism

    /// <summary>
    /// Создать строку для прочерка на графике.
    /// </summary>
    public static void RenderRow(SKCanvas canvas, SKPaint paint, float left, float right, float height, float yPixelPosition, float xPixelLeftOffset = default, float xPixelRightOffset = default)
    {
        // The offsets narrow the bar from each end, and the bar is centred on yPixelPosition: y
        // 100 with height 4 spans 98 to 102.
        var xPixelFrom = left + xPixelLeftOffset;
        var xPixelTo = right - xPixelRightOffset;
        var yPixelFrom = yPixelPosition - height / 2;
        var yPixelTo = yPixelPosition + height / 2;
        var rect = new SKRect(xPixelFrom, yPixelTo, xPixelTo, yPixelFrom);
        canvas.DrawRect(rect, paint);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static void RenderRoundRow(this SKCanvas canvas, SKPaint paint, float left, float right, float height, float yPixelPosition, float xPixelLeftOffset = default, float xPixelRightOffset = default)
    {
        var xPixelFrom = left + xPixelLeftOffset;
        var xPixelTo = right - xPixelRightOffset;
        // Nothing is drawn when the offsets leave no width or the height is zero or negative.
        if (xPixelTo <= xPixelFrom || height <= 0f)
            return;

        var halfHeight = height * 0.5f;

        var yPixelFrom = yPixelPosition - halfHeight;
        var yHeight = height;
        const float corner = 2f;
        // DrawRoundRect takes x, y, width and height here, with a fixed 2-pixel corner radius on
        // both axes.
        canvas.DrawRoundRect(xPixelFrom, yPixelFrom, xPixelTo - xPixelFrom, yHeight, corner, corner, paint);
    }

    /// <summary>
    /// Отрисовка скруглённого прямоугольника (целиком) по двум крайним пикселям вдоль Y.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static void RenderRoundRectangle(
        this SKCanvas canvas,
        SKPaint paint,
        float left,
        float right,
        float bottom,
        float top,
        float height,
        float xPixelLeftOffset = default,
        float xPixelRightOffset = default)
    {
        float xFrom = left + xPixelLeftOffset;
        float xTo = right - xPixelRightOffset;
        if (xTo <= xFrom) return;

        float halfHeight = height * 0.5f;
        // The rectangle reaches half a row height beyond each edge pixel: top 50, bottom 80,
        // height 10 gives 45 and 85.
        float yFrom = top - halfHeight;
        float yTo = bottom + halfHeight;

        // Taking the minimum and the absolute span makes the result the same whichever of top and
        // bottom is the larger pixel value.
        float yMin = Math.Min(yFrom, yTo);
        float yLen = MathF.Abs(yFrom - yTo);
        if (yLen <= 0f) return;

        canvas.DrawRoundRect(xFrom, yMin, xTo - xFrom, yLen, 2f, 2f, paint);
    }


    /// <summary>
    /// Создать линию на графике.
    /// </summary>
    public static void RenderLine(RenderPack rp, List<Pixel> pixels, SKPaint paint)
    {
        // A polyline needs at least two points; shorter lists draw nothing.
        if (pixels.Count < 2)
            return;
        // The path is disposed by the using declaration after it is drawn.
        using var path = new SKPath();
        path.MoveTo(pixels[0].ToSKPoint());
        for (int i = 1; i < pixels.Count; i++)
        {
            var current = pixels[i];
            path.LineTo(current.ToSKPoint());
        }
        rp.Canvas.DrawPath(path, paint);
    }

    /// <summary>
    /// Создать линию по двум точкам на графике.
    /// </summary>
    public static void RenderLine(RenderPack rp, Pixel firstPixel, Pixel secondPixel, SKPaint paint)
    {
        using var path = new SKPath();
        path.MoveTo(firstPixel.ToSKPoint());
        path.LineTo(secondPixel.ToSKPoint());
        rp.Canvas.DrawPath(path, paint);
    }

    public static void RenderHorizontalLine(SKCanvas canvas, SKPaint paint, float left, float right, float yPixelPosition)
        => canvas.DrawLine(left, yPixelPosition, right, yPixelPosition, paint);

    /// <summary>
    /// Draws screener text with the specified alignment.
    /// </summary>
    public static void RenderScreenerText(SKCanvas canvas, SKPaint paint, float xPixelPosition, float yPixelPosition, string text, Alignment alignment)
    => RenderText(canvas, paint, xPixelPosition, yPixelPosition, text, alignment, Cache);

    public static void RenderOrderBookText(this SKCanvas canvas, SKPaint paint, float xPixelPosition, float yPixelPosition, string text, Alignment alignment)
    => RenderText(canvas, paint, xPixelPosition, yPixelPosition, text, alignment, OrderBookCache);

    public static void RenderOrderBookDisplayText(this SKCanvas canvas, SKPaint paint, float xPixelPosition, float yPixelPosition, string text, Alignment alignment)
    => RenderText(canvas, paint, xPixelPosition, yPixelPosition, text, alignment, OrderBookDisplayCache);

    public static void RenderOrderBookBoldText(this SKCanvas canvas, SKPaint paint, float xPixelPosition, float yPixelPosition, string text, Alignment alignment)
    => RenderText(canvas, paint, xPixelPosition, yPixelPosition, text, alignment, OrderBookBoldCache);

    public static void RenderTradeTicksBoldText(SKCanvas canvas, SKPaint paint, float xPixelPosition, float yPixelPosition, string text, Alignment alignment = Alignment.MiddleCenter)
    => RenderText(canvas, paint, xPixelPosition, yPixelPosition, text, alignment, TradeTicksBoldCache);

    public static void RenderWatchlistText(SKCanvas canvas, SKPaint paint, float xPixelPosition, float yPixelPosition, string text, Alignment alignment)
    => RenderText(canvas, paint, xPixelPosition, yPixelPosition, text, alignment, WatchlistCache);

    private static void RenderText(SKCanvas canvas, SKPaint paint, float x, float y, string text, Alignment alignment, Dictionary<string, SKTextBlob> cache)
    {
        // Save and Restore undo the Translate, so the canvas transform is unchanged after the
        // call.
        canvas.Save();
        var size = Measure(paint, text);
        float horizontalAlignFraction = alignment.HorizontalFraction();
        float verticalAlignFraction = alignment.VerticalFraction();
        float pixelPositionX = size.Width * horizontalAlignFraction;
        float pixelPositionY = size.Height * verticalAlignFraction;
        var rect = new PixelRect(0, size.Width, size.Height, 0);
        // With PixelRect(left, right, bottom, top), the shift puts Left at -width × horizontal
        // fraction and Bottom at height × vertical fraction. A 40×10 text with both fractions 0.5
        // starts at x -20, with its baseline 5 pixels below the anchor.
        rect = rect.WithDelta(-pixelPositionX, pixelPositionY - size.Height);
        canvas.Translate(x, y);
        RenderTextBlob(canvas, text, rect.Left, rect.Bottom, paint, cache);
        canvas.Restore();
    }

    /// <summary>
    /// These dictionaries are static and shared by every caller of the matching render method for
    /// the life of the process.
    /// </summary>
    private static readonly Dictionary<string, SKTextBlob> OrderBookCache = [];
    private static readonly Dictionary<string, SKTextBlob> OrderBookDisplayCache = [];
    private static readonly Dictionary<string, SKTextBlob> OrderBookBoldCache = [];
    private static readonly Dictionary<string, SKTextBlob> TradeTicksBoldCache = [];
    private static readonly Dictionary<string, SKTextBlob> Cache = [];
    private static readonly Dictionary<string, SKTextBlob> WatchlistCache = [];
    private static readonly Dictionary<int, SKTypeface> FallbackCache = [];

    static RendererUtilities()
    {
        // Each cache starts with an empty-string entry, so empty text finds a blob without going
        // through GetOrCreateTextBlob.
        ClearOrderBookTextBlobCache();
        ClearTradeTicksTextBlobCache();
        ClearScreenerTextBlobCache();
        ClearWatchlistTextBlobCache();
    }

    public static void ClearOrderBookTextBlobCache()
    {
        OrderBookCache.Clear();
        OrderBookBoldCache.Clear();
        OrderBookDisplayCache.Clear();
        // The Clear methods drop the cached blobs and put back a fresh empty-string placeholder
        // built from "|" with a default SKFont.
        OrderBookCache[string.Empty] = SKTextBlob.Create("|", new SKFont(), default);
        OrderBookDisplayCache[string.Empty] = SKTextBlob.Create("|", new SKFont(), default);
        OrderBookBoldCache[string.Empty] = SKTextBlob.Create("|", new SKFont(), default);
    }

    public static void ClearTradeTicksTextBlobCache()
    {
        TradeTicksBoldCache.Clear();
        TradeTicksBoldCache[string.Empty] = SKTextBlob.Create("|", new SKFont(), default);
    }

    public static void ClearScreenerTextBlobCache()
    {
        Cache.Clear();
        Cache[string.Empty] = SKTextBlob.Create("|", new SKFont(), default);
    }

    public static void ClearWatchlistTextBlobCache()
    {
        WatchlistCache.Clear();
        WatchlistCache[string.Empty] = SKTextBlob.Create("|", new SKFont(), default);
    }

    /// <summary>
    /// Measures the pixel size of the specified text when rendered with the given paint.
    /// </summary>
    /// <param name="paint">The paint settings used to determine font size and other text attributes.</param>
    /// <param name="text">The text to measure.</param>
    /// <returns>A <see cref="PixelSize"/> object containing the width and height of the rendered text in pixels.</returns>
    public static PixelSize Measure(SKPaint paint, string text)
    {
        SKRect bounds = default;
        var originalTypeface = paint.Typeface;
        // A null typeface on the paint is treated as the default typeface when checking for
        // glyphs.
        var currentTypeface = originalTypeface ?? SKTypeface.CreateDefault();
        var needsFallback = !currentTypeface.ContainsGlyphs(text);

        if (needsFallback)
        {
            // If no font matches the first missing code point, the font found for
            // OrderBookCentralChar is used instead.
            var fallback = GetFallbackTypeface(currentTypeface, text)
                          ?? SKFontManager.Default.MatchCharacter(OrderBookCentralChar);

            if (fallback is not null)
            {
                // The paint's typeface is swapped only for the measurement and then restored, so
                // the caller's paint is left as it was.
                paint.Typeface = fallback;
                paint.MeasureText(text, ref bounds);
                paint.Typeface = originalTypeface;
                return new PixelSize(bounds.Width, bounds.Height);
            }
        }

        // This path is used when all glyphs are present or no fallback typeface could be found.
        paint.MeasureText(text, ref bounds);
        return new PixelSize(bounds.Width, bounds.Height);
    }

    /// <summary>
    /// Renders a cached text blob of the specified text at the given position.
    /// </summary>
    private static void RenderTextBlob(SKCanvas canvas, string text, float x, float y, SKPaint paint, Dictionary<string, SKTextBlob> cache)
    {
        var textBlob = GetOrCreateTextBlob(text, paint, cache);
        canvas.DrawText(textBlob, x, y, paint);
    }

    private static SKTextBlob GetOrCreateTextBlob(string text, SKPaint paint, Dictionary<string, SKTextBlob> textBlobsCache)
    {
        // A hit returns the stored blob even if the paint's size or typeface has since changed.
        if (textBlobsCache.TryGetValue(text, out var cached))
            return cached;

        var originalTypeface = paint.Typeface;

        var currentTypeface = originalTypeface ?? SKTypeface.CreateDefault();

        var needsFallback = !currentTypeface.ContainsGlyphs(text);

        SKTypeface? fallback = null;

        if (needsFallback)
        {
            fallback = GetFallbackTypeface(currentTypeface, text)
                       ?? SKFontManager.Default.MatchCharacter(OrderBookCentralChar);
        }

        // The font is built at the paint's text size, with scale 1 and skew 0, and is disposed
        // once the blob exists. One fallback typeface serves the whole string, chosen for its
        // first missing code point.
        using var font = new SKFont(fallback ?? originalTypeface ?? currentTypeface, paint.TextSize, 1f, 0f);
        cached = SKTextBlob.Create(text, font, default);

        // Trimming runs before the insert, so a full cache is emptied first and the new blob still
        // gets stored.
        TrimTextBlobCache(textBlobsCache);
        textBlobsCache[text] = cached;
        return cached;
    }

    /// <summary>
    /// Finds and returns a fallback typeface capable of rendering the first character in the specified text 
    /// that is not supported by the provided primary typeface.
    /// </summary>
    /// <remarks>
    /// This method supports both BMP (Basic Multilingual Plane) characters and supplementary plane code points (emoji, rare scripts).
    /// Results are cached for improved performance on repeated calls with the same unsupported characters.
    /// </remarks>
    /// <param name="primaryTypeface">Primary typeface that contains some (or none) of the glyphs in <paramref name="text"/>.</param>
    /// <param name="text">Text to inspect for missing glyphs.</param>
    /// <returns>
    /// A <see cref="SKTypeface"/> suitable as a fallback for the first unsupported character,
    /// or <c>null</c> if no fallback is required or could be resolved.
    /// </returns>
    private static SKTypeface? GetFallbackTypeface(SKTypeface primaryTypeface, string text)
    {
        for (var i = 0; i < text.Length; i++)
        {
            // Handle both BMP and supplementary plane code points (emoji, etc.)
            int codePoint;
            // A valid surrogate pair becomes one code point and the loop skips its low half. A
            // lone surrogate is checked as its own char value.
            if (char.IsHighSurrogate(text[i]) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
            {
                codePoint = char.ConvertToUtf32(text[i], text[i + 1]);
                i++; // Skip the low surrogate
            }
            else
            {
                codePoint = text[i];
            }

            if (!primaryTypeface.ContainsGlyph(codePoint))
            {
                // Check cache first
                if (FallbackCache.TryGetValue(codePoint, out var cachedFallback))
                    return cachedFallback;

                var fallback = SKFontManager.Default.MatchCharacter(codePoint)
                       ?? SKFontManager.Default.MatchCharacter(OrderBookCentralChar);

                // The result is stored even when both lookups return null, so the font manager is
                // not asked again for that code point.
                FallbackCache[codePoint] = fallback;

                return fallback;
            }
        }

        return null;
    }

    #endregion

    private const float TextBlobTextSize = 2f;

    /// <summary>
    /// Limit per dictionary. Reaching it clears the whole dictionary rather than evicting single
    /// entries.
    /// </summary>
    private const int MaxTextBlobCacheSize = 10000;

    private static void TrimTextBlobCache(Dictionary<string, SKTextBlob> cache)
    {
        if (cache.Count < MaxTextBlobCacheSize)
            return;
        // The seeded empty-string blob is set aside and re-added after the clear, so it is never
        // disposed here. A full cache of 10000 entries disposes 9999 blobs and goes back to one
        // entry.
        cache.TryGetValue(string.Empty, out var empty);
        foreach (var pair in cache)
        {
            if (!ReferenceEquals(pair.Value, empty))
                pair.Value?.Dispose();
        }
        cache.Clear();
        if (empty is not null)
            cache[string.Empty] = empty;
    }

    /// <summary>
    /// Code point used as the last-resort query for a typeface when no font matches the missing
    /// character itself.
    /// </summary>
    private const int OrderBookCentralChar = 0x4E2D; // 中

}
