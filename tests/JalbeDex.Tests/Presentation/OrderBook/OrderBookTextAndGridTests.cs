using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.CompilerServices;
using JalbeDex.ApplicationCore.Configurations.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.Presentation.Controls.CommonWpfPlot.Utilities;
using JalbeDex.Presentation.Controls.OrderBook.OrderBookBase;
using JalbeDex.Presentation.Controls.OrderBook.OrderBookDrawnings;
using JalbeDex.Presentation.Controls.OrderBook.OrderBookPlot;
using JalbeDex.Presentation.Controls.OrderBook.Utilities;
using ScottPlot;
using SkiaSharp;
using Xunit;

namespace JalbeDex.Tests.Presentation.OrderBook;

public class OrderBookTextAndGridTests
{
    [Theory]
    [InlineData(5000, 100, false, false, "50")]     // coin mode: quantity over price, 4 decimals
    [InlineData(5000, 100, true, true, "5K")]       // dollar mode with thousands reduction
    [InlineData(1234.5678, 100, true, false, "1234.57")] // dollar mode keeps 2 decimals
    [InlineData(5000, 0, false, false, "0")]        // coin mode with no price shows zero
    public void Row_quantity_text_follows_dollar_mode_and_reduction(decimal quantity, decimal price, bool dollarMode, bool reduced, string expected)
    {
        Assert.Equal(expected, PlotUtilities.GetQuantityText(quantity, reduced, price, dollarMode));
    }

    [Theory]
    [InlineData(0.0000123, true, 3, "0.0{4}123")] // leading fractional zeros collapsed
    [InlineData(0.00012, true, 4, "0.00012")]     // fewer zeros than the threshold stay
    [InlineData(0.0000123, false, 3, "0.0000123")]
    [InlineData(0.5, true, 1, "0.5")]             // prices from 0.001 up are never reduced
    public void Price_text_collapses_small_price_zeros(decimal price, bool reduce, int from, string expected)
    {
        Assert.Equal(expected, PlotUtilities.GetPriceText(price, reduce, from));
    }

    [Fact]
    public void Best_prices_become_rows_and_rows_become_prices()
    {
        var resolution = OrderBookExtremesResolver.Resolve(100.25m, 100.30m, 0.05m);

        Assert.True(resolution.ResolvedFromSdk);
        Assert.Equal(2005d, resolution.BestBidCoord);
        Assert.Equal(2006d, resolution.BestAskCoord);
        Assert.Equal(100.25m, OrderBookUtilities.TranslateCoordinatesToPrice(resolution.BestBidCoord, 0.05m));
        // A crossed book is not resolved.
        Assert.False(OrderBookExtremesResolver.Resolve(100.30m, 100.25m, 0.05m).ResolvedFromSdk);
    }

    [Theory]
    [InlineData(RealPositionSide.Short, 95d, true)]  // ask below the entry row: a short is in profit
    [InlineData(RealPositionSide.Long, 105d, true)]  // bid above the entry row: a long is in profit
    public void Position_is_profitable_when_the_market_moved_its_way(RealPositionSide side, double marketRow, bool expected)
    {
        var position = new DisplayedPosition { Side = side, PriceCoordinate = 100d, MaxPnlWickPrice = 100m, MinPnlWickPrice = 100m };
        var method = typeof(OrderBookProcessor).GetMethod("GetDisplayedPositions", BindingFlags.NonPublic | BindingFlags.Static,
            [typeof(DisplayedPosition), typeof(decimal), typeof((double, double)), typeof((decimal, decimal))])!;

        method.Invoke(null, [position, 1m, (marketRow, marketRow), ((decimal)marketRow, (decimal)marketRow)]);

        Assert.Equal(expected, position.IsProfitable);
    }

    /// <summary>
    /// An auto level that has not been triggered is drawn in its own paint, not in the triggered
    /// one (red here; every other paint is blue).
    /// </summary>
    [Fact]
    public void Untriggered_auto_level_is_not_drawn_as_triggered()
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
        var palette = (OrderBookPalette)RuntimeHelpers.GetUninitializedObject(typeof(OrderBookPalette));
        foreach (var field in typeof(OrderBookPalette).GetFields(flags).Where(f => f.FieldType == typeof(SKPaint)))
            field.SetValue(palette, new SKPaint { Color = SKColors.Blue, Style = SKPaintStyle.Stroke });
        palette.AutoLevelPaintTriggeredStroke.Color = SKColors.Red;
        var adapter = (OrderBookAdapter)RuntimeHelpers.GetUninitializedObject(typeof(OrderBookAdapter));
        typeof(OrderBookAdapter).GetField("<OrderBookPalette>k__BackingField", flags)!.SetValue(adapter, palette);
        typeof(OrderBookAdapter).GetField("<GenericConfiguration>k__BackingField", flags)!
            .SetValue(adapter, RuntimeHelpers.GetUninitializedObject(typeof(OrderBookGenericConfiguration)));
        var processor = (OrderBookProcessor)RuntimeHelpers.GetUninitializedObject(typeof(OrderBookProcessor));
        typeof(OrderBookProcessor).GetField("_analytics", flags)!.SetValue(processor, new ConcurrentDictionary<double, List<DisplayedAnalyticsObject>>());
        typeof(OrderBookProcessor).GetField("_displayedLevels", flags)!.SetValue(processor, new ConcurrentDictionary<double, DisplayedLevel>());
        typeof(OrderBookProcessor).GetField("_autoDisplayedLevels", flags)!.SetValue(processor,
            new ConcurrentDictionary<double, DisplayedLevel> { [50] = new DisplayedLevel { PriceCoordinate = 50, Type = GenericLevelType.AutoLevel } });

        using var bitmap = new SKBitmap(100, 100);
        using var canvas = new SKCanvas(bitmap);
        using var plot = new Plot();
        plot.Axes.SetLimits(0, 100, 0, 100);
        var rp = new RenderPack(plot, new PixelRect(0, 100, 100, 0), canvas);
        typeof(RenderPack).GetMethod("CalculateLayout", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)!.Invoke(rp, null);
        new LevelsRenderer(adapter, processor) { Axes = new Axes { XAxis = plot.Axes.Bottom, YAxis = plot.Axes.Left, DataRect = rp.DataRect } }.Render(rp);

        Assert.DoesNotContain(SKColors.Red, bitmap.Pixels);
        Assert.Contains(SKColors.Blue, bitmap.Pixels);
    }
}
