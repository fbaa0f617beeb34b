using System.Reflection;
using System.Runtime.CompilerServices;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Configurations.Chart;
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Indicators;
using JalbeDex.Presentation.Controls.Chart.ChartBase;
using JalbeDex.Presentation.Controls.Chart.Indicators;
using ScottPlot;
using SkiaSharp;
using Xunit;

namespace JalbeDex.Tests.Presentation.Chart;

public class NatrIndicatorTests
{
    /// <summary>
    /// True ranges 2, 2 and 4 average (simple) to 8/3, which over the last close of 12 is a NATR of
    /// 22.22 %: the board highlights the value only when it reaches the threshold.
    /// </summary>
    [Theory]
    [InlineData(22.2, true)]
    [InlineData(22.3, false)]
    public void Natr_of_the_last_candles_is_highlighted_from_its_threshold(double threshold, bool highlighted)
    {
        var settings = new ChartGenericConfiguration
        {
            NatrLength = 3,
            NatrAvgType = NatrAverageType.Sma,
            NatrAvgVolLength = 1,
            NatrCorrPeriod = 100,
            NatrThresholdNatr = threshold,
            NatrThresholdAvgVol = 1_000_000_000,
            NatrShowTitles = false,
            NatrShowDayVol = false,
            NatrShowAvgVol = false,
            NatrShowCorr = false,
            NatrShowFund = false,
            NatrShowMarkPrice = false,
            NatrShowIndexPrice = false,
            NatrShowPrice = false,
            NatrShowNatr = true,
        };
        var configuration = (AppConfiguration)RuntimeHelpers.GetUninitializedObject(typeof(AppConfiguration));
        typeof(AppConfiguration).GetField("_chartGenericConfiguration", BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(configuration, settings);
        var natr = new NatrIndicator(null!, configuration);

        var start = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        var minute = TimeSpan.FromMinutes(1);
        var candles = new List<VolumedOHLC>
        {
            new(10, 11, 9, 10, start, minute, 1),
            new(10, 12, 10, 11, start.AddMinutes(1), minute, 1),
            new(11, 13, 11, 12, start.AddMinutes(2), minute, 1),
            new(12, 16, 12, 12, start.AddMinutes(3), minute, 1),
        };

        Assert.Equal(highlighted, RendersColor(natr, candles, SKColors.Red));
    }

    /// <summary>
    /// Renders the board on a bitmap with the chart palette's paints made plain blue and the
    /// high-value fill in the given colour, and tells whether any pixel of that colour was drawn.
    /// </summary>
    private static bool RendersColor(NatrIndicator natr, List<VolumedOHLC> candles, SKColor color)
    {
        var palette = (ChartPalette)RuntimeHelpers.GetUninitializedObject(typeof(ChartPalette));
        for (var type = typeof(ChartPalette); type is not null; type = type.BaseType)
        {
            foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (field.FieldType == typeof(SKPaint))
                    field.SetValue(palette, new SKPaint { Color = SKColors.Blue });
            }
        }

        palette.PaintNatrHighValue.Color = color;
        palette.PaintBorder.Style = SKPaintStyle.Stroke;

        using var bitmap = new SKBitmap(600, 400);
        using var canvas = new SKCanvas(bitmap);
        using var plot = new Plot();
        var rp = new RenderPack(plot, new PixelRect(0, 600, 400, 0), canvas);
        typeof(RenderPack).GetMethod("CalculateLayout", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)!.Invoke(rp, null);
        natr.Render(rp, candles, palette, null!, CurrencyPairDefaults.Instance, []);

        for (var x = 0; x < bitmap.Width; x++)
            for (var y = 0; y < bitmap.Height; y++)
                if (bitmap.GetPixel(x, y) == color)
                    return true;
        return false;
    }
}
