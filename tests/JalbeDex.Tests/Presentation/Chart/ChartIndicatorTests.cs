using System.Reflection;
using System.Runtime.CompilerServices;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Configurations.Chart;
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.Presentation.Controls.Chart.ChartBase;
using JalbeDex.Presentation.Controls.Chart.ChartSouces;
using JalbeDex.Presentation.Controls.Chart.ChartStatusInformation;
using JalbeDex.Presentation.Controls.Chart.DrawingPlottables;
using JalbeDex.Presentation.Controls.Chart.Indicators;
using ScottPlot;
using SkiaSharp;
using Xunit;

namespace JalbeDex.Tests.Presentation.Chart;

public class ChartIndicatorTests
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
        var natr = new NatrIndicator(null!, Configuration(settings));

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
    /// Closes 10, 11, 10, 11 with a period of 2: the seed averages a gain and a loss of 1 (RSI 50),
    /// then Wilder smoothing of the last gain gives 0.75 against 0.25, an RSI of 75, which the pane
    /// draws a quarter of the band below its top.
    /// </summary>
    [Fact]
    public void Rsi_line_ends_at_the_wilder_smoothed_value_of_the_last_close()
    {
        var rsi = new RsiIndicator(Configuration(new ChartGenericConfiguration { RsiPeriod = 2, RsiMaEnabled = false }));
        var start = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        var minute = TimeSpan.FromMinutes(1);
        var candles = new List<VolumedOHLC>
        {
            new(10, 10, 10, 10, start, minute, 1),
            new(10, 11, 10, 11, start.AddMinutes(1), minute, 1),
            new(11, 11, 10, 10, start.AddMinutes(2), minute, 1),
            new(10, 11, 10, 11, start.AddMinutes(3), minute, 1),
        };
        var palette = Palette();
        palette.PaintRsiLine.Color = SKColors.Red;
        palette.PaintRsiLine.Style = SKPaintStyle.Stroke;
        palette.PaintRsiLine.IsAntialias = false;

        using var bitmap = new SKBitmap(600, 100);
        using var canvas = new SKCanvas(bitmap);
        using var plot = new Plot();
        plot.Axes.SetLimitsX(candles[0].OADate - minute.TotalDays, candles[3].OADate + minute.TotalDays);
        var axes = new Axes { XAxis = plot.Axes.Bottom, YAxis = plot.Axes.Left, DataRect = new PixelRect(0, 600, 100, 0) };
        rsi.RenderPane(RenderPack(plot, canvas, 600, 100), candles, palette, axes, CurrencyPairDefaults.Instance, new SKRect(0, 0, 600, 100));

        var (lastX, lastY) = (-1, -1);
        for (var x = 0; x < bitmap.Width; x++)
            for (var y = 0; y < bitmap.Height; y++)
                if (bitmap.GetPixel(x, y) == SKColors.Red && x > lastX)
                    (lastX, lastY) = (x, y);
        Assert.InRange(lastX, 478, 481);
        Assert.InRange(lastY, 24, 27);
    }

    /// <summary>
    /// A symbol without history gives the chart an empty candle list: the status line is set to an
    /// empty candle and must still build its text instead of throwing.
    /// </summary>
    [Fact]
    public void Status_line_of_a_chart_without_candles_is_built()
    {
        var adapter = (ChartAdapter)RuntimeHelpers.GetUninitializedObject(typeof(ChartAdapter));
        typeof(ChartAdapter).GetField("_chartGenericConfiguration", BindingFlags.Instance | BindingFlags.NonPublic)!
            .SetValue(adapter, new ChartGenericConfiguration { ShowStatusOhlc = true, ShowStatusChange = true, ShowStatusVol = true, ShowStatusAvgVol = true });
        var status = new ChartStatusInfo(new VolumedOhlcSource([]), Palette(), adapter);

        status.Ohlc = default;

        Assert.Equal(default, status.Ohlc);
    }

    /// <summary>
    /// Past 100 drawing actions on one pair, the undo and redo stacks drop their oldest entry and
    /// keep the rest newest first, so undo still takes back the latest action.
    /// </summary>
    [Theory]
    [InlineData("RecordAction", "_appliedActions")]
    [InlineData("RecordUnappliedAction", "_unappliedActions")]
    public void Undo_history_past_its_cap_drops_the_oldest_action(string record, string stacks)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
        var adapter = (ChartAdapter)RuntimeHelpers.GetUninitializedObject(typeof(ChartAdapter));
        var entryType = typeof(ChartAdapter).Assembly.GetType(typeof(ChartAdapter).FullName + "+ActionEntryChart")!;
        var add = Enum.ToObject(typeof(ChartAdapter).Assembly.GetType(typeof(ChartAdapter).FullName + "+ChartActionType")!, 0);
        var stacksField = typeof(ChartAdapter).GetField(stacks, flags)!;
        stacksField.SetValue(adapter, Activator.CreateInstance(stacksField.FieldType));
        var key = CurrencyPairDefaults.Instance.ToAggregatedCurrencyPairKey;
        var drawings = Enumerable.Range(0, 101).Select(_ => new UpArrow()).ToList();

        foreach (var drawing in drawings)
            typeof(ChartAdapter).GetMethod(record, flags)!.Invoke(adapter, [key, Activator.CreateInstance(entryType, add, drawing)]);

        var stack = (System.Collections.IEnumerable)((System.Collections.IDictionary)stacksField.GetValue(adapter)!)[key]!;
        var kept = stack.Cast<object>().Select(e => (UpArrow)entryType.GetProperty("Plottable")!.GetValue(e)!).ToList();
        Assert.Equal(Enumerable.Reverse(drawings).Take(100), kept);
    }

    /// <summary>
    /// The click that finishes a shape ends its drawing: a curve, arc, ellipse or triangle drawn to
    /// (2, 2) keeps its points when the mouse then moves on to (9, 9).
    /// </summary>
    [Theory]
    [InlineData(typeof(Curve))]
    [InlineData(typeof(Arc))]
    [InlineData(typeof(Ellipse))]
    [InlineData(typeof(Triangle))]
    public void Finished_shape_no_longer_follows_the_mouse(Type shapeType)
    {
        var shape = (AbstractDrawingPlottable)Activator.CreateInstance(shapeType, new Coordinates(0, 0), new Coordinates(0, 0), null, Guid.Empty)!;
        shape.DrawingState = DrawingState.Drawing;
        while (shape.DrawingState == DrawingState.Drawing)
        {
            shape.ChangeCurrentCoordinate(new Coordinates(2, 2));
            shape.AddCoordinate(new Coordinates(2, 2));
        }
        var drawn = shape.Points.Select(p => p.Coordinates).ToList();

        shape.ChangeCurrentCoordinate(new Coordinates(9, 9));

        Assert.Equal(drawn, shape.Points.Select(p => p.Coordinates));
    }

    private static AppConfiguration Configuration(ChartGenericConfiguration settings)
    {
        var configuration = (AppConfiguration)RuntimeHelpers.GetUninitializedObject(typeof(AppConfiguration));
        typeof(AppConfiguration).GetField("_chartGenericConfiguration", BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(configuration, settings);
        return configuration;
    }

    /// <summary>
    /// The chart palette with every paint plain blue (its constructor reads the WPF theme).
    /// </summary>
    private static ChartPalette Palette()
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

        palette.PaintBorder.Style = SKPaintStyle.Stroke;
        return palette;
    }

    private static RenderPack RenderPack(Plot plot, SKCanvas canvas, int width, int height)
    {
        var rp = new RenderPack(plot, new PixelRect(0, width, height, 0), canvas);
        typeof(RenderPack).GetMethod("CalculateLayout", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)!.Invoke(rp, null);
        return rp;
    }

    /// <summary>
    /// Renders the board on a bitmap, the palette's high-value fill in the given colour, and tells
    /// whether any pixel of that colour was drawn.
    /// </summary>
    private static bool RendersColor(NatrIndicator natr, List<VolumedOHLC> candles, SKColor color)
    {
        var palette = Palette();
        palette.PaintNatrHighValue.Color = color;

        using var bitmap = new SKBitmap(600, 400);
        using var canvas = new SKCanvas(bitmap);
        using var plot = new Plot();
        var rp = RenderPack(plot, canvas, 600, 400);
        natr.Render(rp, candles, palette, null!, CurrencyPairDefaults.Instance, []);

        for (var x = 0; x < bitmap.Width; x++)
            for (var y = 0; y < bitmap.Height; y++)
                if (bitmap.GetPixel(x, y) == color)
                    return true;
        return false;
    }
}
