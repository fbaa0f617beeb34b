/*
 * Draws horizontal lines for order book levels, density-change analytics objects and one funding
 * level across the plot's data area, limited to the price range visible on the Y axis. Render asks
 * the processor for all three sets using the current Y limits and stops early if none fall inside.
 * It then sets one stroke width on eight shared palette paints and draws the levels, the density
 * signals and the funding line. The funding line gets rate and countdown text, and Ray levels can
 * get an age label built by FormatoEdad.
 */
using System.Globalization;
using JalbeDex.ApplicationCore.Primitives.Enums.Analytics;
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using JalbeDex.Presentation.Controls.CommonWpfPlot.Utilities;
using JalbeDex.Presentation.Controls.OrderBook.OrderBookBase;
using JalbeDex.Presentation.Controls.OrderBook.OrderBookPlot;
using ScottPlot;
using ScottPlot.Plottables;

namespace JalbeDex.Presentation.Controls.OrderBook.OrderBookDrawnings;

/// <summary>
/// Plottable added to a ScottPlot plot; it takes part in rendering only and reports no legend
/// items.
/// </summary>
public class LevelsRenderer : IPlottable
{
    private readonly OrderBookAdapter _adapter;
    /// <summary>
    /// Palette taken from the adapter in the constructor; Render changes its stroke widths on every
    /// call, so other users of the same palette see the last width set here.
    /// </summary>
    private readonly OrderBookPalette _палитра;
    private readonly OrderBookProcessor _procesador;
    private bool _isVisible = true;
    /// <summary>
    /// Replaced by the plot through the Axes setter; until then Render may find no X or Y axis and
    /// draw nothing.
    /// </summary>
    private IAxes _axes = new Axes();

    public LevelsRenderer(OrderBookAdapter adapter, OrderBookProcessor orderBookProcessor)
    {
        _adapter = adapter;
        _палитра = adapter.OrderBookPalette;
        _procesador = orderBookProcessor;
    }

    public bool IsVisible
    {
        get => _isVisible;
        set => _isVisible = value;
    }

    public IAxes Axes
    {
        get => _axes;
        set => _axes = value;
    }

    public IEnumerable<LegendItem> LegendItems => LegendItem.None;
    /// <summary>
    /// Returns a default AxisLimits rather than limits computed from the levels.
    /// </summary>
    public AxisLimits GetAxisLimits()
    {
      return new AxisLimits();
    }

    public void Render(RenderPack rp)
    {
        // Without both axes, prices cannot be turned into pixel rows.
        if (Axes.YAxis == null || Axes.XAxis == null)
            return;

        // goreIzquierda holds the right edge of the data area and izquierda holds the left edge.
        float goreIzquierda = rp.DataRect.Right;
        float izquierda = rp.DataRect.Left;
        (double, double) limitesPrecio = (Axes.YAxis.Min, Axes.YAxis.Max);

        List<DisplayedLevel> displayedLevels = _procesador.GetDisplayedLevelsOnUi(limitesPrecio);
        List<DisplayedAnalyticsObject> displayedAnalyticsObjects = _procesador.GetDisplayedAnalyticsObjectsOnUi(limitesPrecio);
        DisplayedFundingLevel? displayedFundingLevel = _procesador.GetDisplayedFundingLevelOnUi(limitesPrecio);

        if (displayedLevels.Count == 0 && displayedAnalyticsObjects.Count == 0 && displayedFundingLevel is null)
            return;

        // Pixel height of one price row, measured at the bottom of the visible range; the sign can
        // be negative, which is why FullRow takes Math.Abs.
        float alturaPixelFila = Axes.GetPixelY(limitesPrecio.Item1 + PlotUtilities.RowSize) - Axes.GetPixelY(limitesPrecio.Item1);
        OrderBookLevelThickness thickness = _adapter.GenericConfiguration.LevelThickness;
        bool esMaximo = thickness == OrderBookLevelThickness.FullRow;
        float grosor = thickness switch
        {
            OrderBookLevelThickness.Pixel1 => 1f,
            OrderBookLevelThickness.Pixel2 => 2f,
            OrderBookLevelThickness.Pixel3 => 3f,
            OrderBookLevelThickness.Pixel4 => 4f,
            OrderBookLevelThickness.Pixel5 => 5f,
            OrderBookLevelThickness.FullRow => Math.Abs(alturaPixelFila),
            _ => 1f
        };

        // All level paints get the same width before drawing, so each line this pass uses the
        // configured thickness.
        _палитра.LevelPaintStroke.StrokeWidth = grosor;
        _палитра.LevelPaintTriggeredStroke.StrokeWidth = grosor;
        _палитра.SignalLevelPaintStroke.StrokeWidth = grosor;
        _палитра.SignalLevelPaintTriggeredStroke.StrokeWidth = grosor;
        _палитра.AutoLevelPaintStroke.StrokeWidth = grosor;
        _палитра.AutoLevelPaintTriggeredStroke.StrokeWidth = grosor;
        _палитра.DensityLevelPaintStroke.StrokeWidth = grosor;
        _палитра.DensityLevelPaintTriggeredStroke.StrokeWidth = grosor;

        // Lines are inset 2 px on the left and 4 px on the right unless FullRow is set; a data
        // area from 100 to 400 gives lines from 102 to 396.
        float inicioX = esMaximo ? izquierda : izquierda + 2;
        float finX = esMaximo ? goreIzquierda : goreIzquierda - 4;

        foreach (DisplayedLevel level in displayedLevels)
        {
            // Signal and AutoLevel have their own paints; any other type, Ray included, uses the
            // plain level paints, and each type has a triggered variant.
            var paint = level.Type switch
            {
                GenericLevelType.Signal => level.IsTriggered ? _палитра.SignalLevelPaintTriggeredStroke : _палитра.SignalLevelPaintStroke,
                GenericLevelType.AutoLevel => level.IsTriggered ? _палитра.AutoLevelPaintTriggeredStroke : _палитра.AutoLevelPaintStroke,
                _ => level.IsTriggered ? _палитра.LevelPaintTriggeredStroke : _палитра.LevelPaintStroke
            };

            RendererUtilities.RenderHorizontalLine(rp.Canvas, paint, inicioX, finX, Axes.GetPixelY(level.PriceCoordinate));

            if (level.Type == GenericLevelType.Ray && _adapter.GenericConfiguration.ShowRayTimeAgeLabel)
            {
                string edad = FormatoEdad(DateTime.UtcNow - level.TimeStump);
                // Age label starts 6 px from the left edge and sits 2 px above the line.
                RendererUtilities.RenderOrderBookText(rp.Canvas, _палитра.FundingLevelTextPaint, izquierda + 6, Axes.GetPixelY(level.PriceCoordinate) - 2, edad, Alignment.LowerLeft);
            }
        }

        foreach (DisplayedAnalyticsObject level in displayedAnalyticsObjects)
        {
            // Only density-change signals are drawn; other analytics object types are skipped.
            if (level.Type != MonitoredObjectType.OnDensityChangeSignal)
                continue;
            var paint = level.IsTriggered ? _палитра.DensityLevelPaintTriggeredStroke : _палитра.DensityLevelPaintStroke;
            RendererUtilities.RenderHorizontalLine(rp.Canvas, paint, inicioX, finX, Axes.GetPixelY(level.PriceCoordinate));
        }

        if (displayedFundingLevel is not null)
        {
            float y = Axes.GetPixelY(displayedFundingLevel.PriceCoordinate);
            // Always uses the inset ends, even with FullRow, and uses a paint whose width is not
            // set above.
            RendererUtilities.RenderHorizontalLine(rp.Canvas, _палитра.FundingLevelPaintStroke, izquierda + 2, goreIzquierda - 4, y);
            string ratio = displayedFundingLevel.RatePercent.ToString(LocalizationStrings.Formats.FundingRateFormat, CultureInfo.InvariantCulture) + LocalizationStrings.Symbols.Percent;
            // A countdown that has already passed is shown as zero instead of negative.
            TimeSpan restante = displayedFundingLevel.TimeToNextFunding < TimeSpan.Zero
                ? TimeSpan.Zero
                : displayedFundingLevel.TimeToNextFunding;
            // Under one hour the text shows minutes and seconds; otherwise whole hours come from
            // TotalHours, so 90 minutes gives hour 1, minutes 30.
            string time = restante.TotalHours < 1
                ? $"{restante.Minutes.ToString(LocalizationStrings.TimeParts.ClockNumberFormat)}{LocalizationStrings.TimeParts.ClockSeparator}{restante.Seconds.ToString(LocalizationStrings.TimeParts.ClockNumberFormat)}"
                : $"{((int)restante.TotalHours).ToString(LocalizationStrings.TimeParts.ClockNumberFormat)}{LocalizationStrings.TimeParts.ClockSeparator}{restante.Minutes.ToString(LocalizationStrings.TimeParts.ClockNumberFormat)}{LocalizationStrings.TimeParts.ClockSeparator}{restante.Seconds.ToString(LocalizationStrings.TimeParts.ClockNumberFormat)}";
            // The rate is drawn 4 px above the line and the countdown 4 px below it, so the two
            // texts do not overlap the line.
            float textoRatioY = y - 4;
            RendererUtilities.RenderOrderBookText(rp.Canvas, _палитра.FundingLevelTextPaint, izquierda + 6, textoRatioY, ratio, Alignment.LowerLeft);
            float textoTiempoY = y + 4;
            RendererUtilities.RenderOrderBookText(rp.Canvas, _палитра.FundingLevelTextPaint, izquierda + 6, textoTiempoY, time, Alignment.UpperLeft);
        }
    }

    /// <summary>
    /// Chooses the largest whole unit and truncates it: 2.5 days gives 2 with DayShort, 3 h 20 min
    /// gives 3 with HourShort, and 45 s gives 0 with MinuteShort; negative ages, such as timestamps
    /// in the future, count as zero.
    /// </summary>
    private static string FormatoEdad(TimeSpan timeSpanAge)
    {
        if (timeSpanAge < TimeSpan.Zero)
        {
            timeSpanAge = TimeSpan.Zero;
        }

        return timeSpanAge.TotalDays >= 1
            ? ((int)timeSpanAge.TotalDays).ToString(CultureInfo.InvariantCulture) + LocalizationStrings.TimeParts.DayShort
            : timeSpanAge.TotalHours >= 1
                ? ((int)timeSpanAge.TotalHours).ToString(CultureInfo.InvariantCulture) + LocalizationStrings.TimeParts.HourShort
                : ((int)timeSpanAge.TotalMinutes).ToString(CultureInfo.InvariantCulture) + LocalizationStrings.TimeParts.MinuteShort;
    }
}
