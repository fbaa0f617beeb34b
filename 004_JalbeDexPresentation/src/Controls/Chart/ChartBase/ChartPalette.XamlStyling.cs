/*
 * Keeps one set of SkiaSharp paints and a few plot colors for chart drawing in step with the
 * active chart theme and the chart settings. The constructor wires theme, font-size,
 * line-thickness, crosshair and font-family events to handlers, then runs the full refresh once so
 * that every paint is configured before first use. The full refresh looks up each color by
 * ThemeColorType in the theme's hex dictionary, converts it to a plot color and passes the
 * existing paint to a fill, line or text helper along with a thickness, dash pattern or typeface
 * and font size. Narrower handlers redo only the text paints or only the crosshair line. Callers
 * read the paints through properties, and because no paint object is ever replaced, a reference
 * they hold stays valid across refreshes.
 */
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Configurations.Chart;
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Themes;
using JalbeDex.Presentation.Controls.Chart.Extensions;
using JalbeDex.Presentation.Controls.CommonWpfPlot;
using JalbeDex.Presentation.Controls.CommonWpfPlot.Utilities;
using ScottPlot;
using SkiaSharp;

namespace JalbeDex.Presentation.Controls.Chart.ChartBase
{
    /// <summary>
    /// Holds the chart's paints. Handlers reconfigure these paints in place when the theme or a
    /// chart setting changes. It builds on BaseCommonPalette, which supplies ToolsTheme,
    /// FontFamilyConfiguration, TypefaceManager and the fill helper used here.
    /// </summary>
    public sealed class ChartPalette : BaseCommonPalette
    {
        /// <summary>
        /// Backing field for Instance. It is set by the first call to Instance and is not reset in
        /// this class.
        /// </summary>
        private static ChartPalette _instance;
        /// <summary>
        /// Chart settings taken from the AppConfiguration given to the constructor. They supply the
        /// font size, the drawn-line thickness and the crosshair style and thickness, and they
        /// raise the change events handled below.
        /// </summary>
        private readonly ChartGenericConfiguration _chartGenericConfiguration;
        /// <summary>
        /// Font size handed to every text paint. The value 12 is only a starting value: the
        /// constructor's full refresh runs UpdateForThemeChange first, which overwrites it from the
        /// configuration before any text paint is set up.
        /// </summary>
        private int _fontSize = 12;

        #region PrimitiveMembers

        /// <summary>
        /// Marker style for filled circles of size 10. Both fill and outline take the
        /// FiestaGradient.CloseDark color, converted to a hex string and back into a ScottPlot
        /// color. It is built once at field initialization and no handler here touches it, so it
        /// does not follow theme changes.
        /// </summary>
        private readonly MarkerStyle _markerStyle = new(MarkerShape.FilledCircle, 10, ScottPlot.Color.FromHex(FiestaGradient.CloseDark.Color.ToHex()))
        {
            // The outline uses the same color as the fill, so the marker reads as one solid disc.
            OutlineColor = ScottPlot.Color.FromHex(FiestaGradient.CloseDark.Color.ToHex())
        };

        /// <summary>
        /// Each paint below is a readonly reference created empty. Its color, stroke, dash and text
        /// settings come only from the Apply helpers in the handlers, so a paint read before the
        /// constructor's refresh would be unconfigured.
        /// </summary>
        private readonly SKPaint _paintLine = new();
        private readonly SKPaint _paintLineLabel = new();

        /// <summary>
        /// Signal line paint and its label paint. The line gets a dashed stroke and the label gets
        /// a fill in the same signal color.
        /// </summary>
        private readonly SKPaint _paintSignalLine = new();
        private readonly SKPaint _paintSignalLineLabel = new();


        /// <summary>
        /// Paint for a signal line once it has been triggered. It is dashed like the plain signal
        /// line but takes its own theme color.
        /// </summary>
        private readonly SKPaint _paintTriggeredSignalLine = new();

        private readonly SKPaint _paintSignalTrendLine = new();

        private readonly SKPaint _paintTriggeredSignalTrendLine = new();

        /// <summary>
        /// The auto-level paint is configured as a fill with the order-book auto-level color. The
        /// auto-trends paint is configured as a line with the configured drawn-line thickness.
        /// </summary>
        private readonly SKPaint _paintAutoLevelLine = new();
        private readonly SKPaint _paintAutoTrendsLine = new();

        private readonly SKPaint _paintMarker = new();

        /// <summary>
        /// Rising and falling paints come in several shapes that share colors. PaintRising and
        /// PaintRisingBody both get the rising candle body color, and PaintRisingLine and
        /// PaintRisingWick both get the rising wick color at thickness 1. The falling paints follow
        /// the same pattern.
        /// </summary>
        private readonly SKPaint _paintRising = new();
        private readonly SKPaint _paintRisingLineText = new();

        private readonly SKPaint _paintRisingLine = new();

        private readonly SKPaint _paintFalling = new();
        private readonly SKPaint _paintFallingLineText = new();
        private readonly SKPaint _paintFallingLine = new();


        private readonly SKPaint _paintRisingBody = new();
        private readonly SKPaint _paintFallingBody = new();


        /// <summary>
        /// Candle border paints are stroked at a fixed 0.6, thinner than the wicks at 1. The
        /// drawn-lines setting does not affect them.
        /// </summary>
        private readonly SKPaint _paintRisingBorder = new();
        private readonly SKPaint _paintFallingBorder = new();


        private readonly SKPaint _paintRisingWick = new();
        private readonly SKPaint _paintFallingWick = new();


        private readonly SKPaint _paintTrendLine = new();


        /// <summary>
        /// Horizontal ray, level and rectangle each pair a stroke paint, which uses the configured
        /// drawn-line thickness, with a fill paint for their label or background.
        /// </summary>
        private readonly SKPaint _paintHorizontalRay = new();
        private readonly SKPaint _paintHorizontalRayLabelText = new();
        private readonly SKPaint _paintHorizontalRayLabelBackground = new();


        private readonly SKPaint _paintLevel = new();
        private readonly SKPaint _paintLevelLabelText = new();
        private readonly SKPaint _paintLevelLabelBackground = new();

        private readonly SKPaint _paintRectangle = new();
        private readonly SKPaint _paintRectangleBackground = new();



        /// <summary>
        /// Status text paints are refreshed together with the other chart text in
        /// UpdateForThemeChange, so they follow both font size and font family.
        /// </summary>
        private readonly SKPaint _paintStatusLabelText = new();
        private readonly SKPaint _paintStatusValueText = new();

        /// <summary>
        /// Density text and background paints for the screener and the heatmap. The text paints are
        /// refreshed in the parameterless font-size handler and in the full refresh, but not in
        /// UpdateForThemeChange.
        /// </summary>
        private readonly SKPaint _paintScreenerBuyDensityText = new();
        private readonly SKPaint _paintScreenerBuyDensityBackground = new();
        private readonly SKPaint _paintScreenerSellDensityText = new();
        private readonly SKPaint _paintScreenerSellDensityBackground = new();

        private readonly SKPaint _paintHeatmapBuyDensityText = new();
        private readonly SKPaint _paintHeatmapBuyDensityBackground = new();
        private readonly SKPaint _paintHeatmapSellDensityText = new();
        private readonly SKPaint _paintHeatmapSellDensityBackground = new();
        private readonly SKPaint _paintHeatmapLongLine = new();
        private readonly SKPaint _paintHeatmapShortLine = new();

        /// <summary>
        /// Paints for position zones, lines, percent, labels and filled orders, with a long and a
        /// short variant of each. Only the two position lines are strokes (dotted, thickness 2);
        /// the rest are fills.
        /// </summary>
        private readonly SKPaint _paintPositionLongZone = new();
        private readonly SKPaint _paintPositionShortZone = new();
        private readonly SKPaint _paintPositionLongLine = new();
        private readonly SKPaint _paintPositionShortLine = new();
        private readonly SKPaint _paintPositionLongPercent = new();
        private readonly SKPaint _paintPositionShortPercent = new();
        private readonly SKPaint _paintPositionLongLabel = new();
        private readonly SKPaint _paintPositionShortLabel = new();
        private readonly SKPaint _paintBuyFilledOrder = new();
        private readonly SKPaint _paintSellFilledOrder = new();

        private readonly SKPaint _paintPositionLongVolume = new();
        private readonly SKPaint _paintPositionShortVolume = new();

        /// <summary>
        /// Falling ruler line paint, stroked at a fixed thickness of 2 with the short ruler color.
        /// Its rising counterpart is declared further down with the long ruler color.
        /// </summary>
        private readonly SKPaint _paintFallingRulerLine = new();
        private readonly SKPaint _paintFallingVolume = new();
        /// <summary>
        /// Order matters here. All handlers are attached first, then typefaces are built, then the
        /// full refresh runs. The refresh needs the typefaces because every text paint reads
        /// TypefaceManager.GenericTypeFace. Each instance made through this public constructor
        /// subscribes on its own.
        /// </summary>
        public ChartPalette(IToolsTheme toolsTheme, AppConfiguration appConfiguration) : base(toolsTheme, appConfiguration)
        {
            // Subscribing to the theme event means a theme switch triggers a full refresh of every
            // paint.
            ToolsTheme.ChartThemeChanged += HandleChartThemeChanged;
            _chartGenericConfiguration = appConfiguration.ChartGenericConfiguration;
            // Which HandleFontSizeChanged overload is attached depends on the delegate signature
            // of FontSizeChanged. The parameterless one refreshes only text paints; the one taking
            // IToolsTheme refreshes everything.
            _chartGenericConfiguration.FontSizeChanged += HandleFontSizeChanged;
            _chartGenericConfiguration.DrawnLinesThicknessChanged += HandleDrawnLinesThicknessChanged;
            _chartGenericConfiguration.CrosshairSettingsChanged += HandleCrosshairSettingsChanged;
            FontFamilyConfiguration.ChartFontFamilyChanged += HandleChartFontFamilyChanged;
            // Typefaces must exist before the refresh on the next line, because the text paints
            // are configured with GenericTypeFace.
            TypefaceManager.CreateTypeFaces(FontFamilyConfiguration.ChartFontFamilyConfigurationModel);
            // Runs the full refresh with the base class's current theme, so every paint, the
            // crosshair and the latest-trade colors hold valid values once construction ends.
            HandleFontSizeChanged(ToolsTheme);
        }

        /// <summary>
        /// Text-only refresh. UpdateForThemeChange re-reads the font size and re-applies the
        /// general text paints. The four density text paints are then redone here with the new
        /// size, because UpdateForThemeChange does not include them.
        /// </summary>
        private void HandleFontSizeChanged()
        {
            // Runs first so that _fontSize already holds the new configured size when the density
            // text paints below read it.
            UpdateForThemeChange();
            this.ApplyTextPaint(this.PaintScreenerBuyDensityText, ToolsTheme.HexDictionary[ThemeColorType.ChartScreenerBuyDensityText].ConvertToPlotColor(),
                TypefaceManager.GenericTypeFace, _fontSize);
            this.ApplyTextPaint(this.PaintScreenerSellDensityText, ToolsTheme.HexDictionary[ThemeColorType.ChartScreenerSellDensityText].ConvertToPlotColor(),
                TypefaceManager.GenericTypeFace, _fontSize);
            this.ApplyTextPaint(this.PaintHeatmapBuyDensityText, ToolsTheme.HexDictionary[ThemeColorType.ChartHeatmapBuyDensityText].ConvertToPlotColor(),
                TypefaceManager.GenericTypeFace, _fontSize);
            this.ApplyTextPaint(this.PaintHeatmapSellDensityText, ToolsTheme.HexDictionary[ThemeColorType.ChartHeatmapSellDensityText].ConvertToPlotColor(),
                TypefaceManager.GenericTypeFace, _fontSize);
        }


        /// <summary>
        /// Line thickness feeds many stroke paints across the full refresh, so the whole refresh is
        /// rerun rather than just the affected paints.
        /// </summary>
        private void HandleDrawnLinesThicknessChanged()
        {
            HandleFontSizeChanged(ToolsTheme);
        }

        /// <summary>
        /// Crosshair style or thickness changed. Only the crosshair line paint depends on these
        /// settings, so only it is rebuilt.
        /// </summary>
        private void HandleCrosshairSettingsChanged()
        {
            UpdateCrosshairForThemeChange();
        }

        /// <summary>
        /// A new font family needs new typefaces before the text paints are rebuilt, so that they
        /// pick up the new GenericTypeFace.
        /// </summary>
        private void HandleChartFontFamilyChanged()
        {
            // Must run before UpdateForThemeChange. Otherwise the text paints would be rebuilt
            // with the previous typeface.
            TypefaceManager.CreateTypeFaces(FontFamilyConfiguration.ChartFontFamilyConfigurationModel);
            UpdateForThemeChange();
        }

        /// <summary>
        /// A theme switch can change any color, so the full refresh reruns with the current theme.
        /// </summary>
        private void HandleChartThemeChanged()
        {
            HandleFontSizeChanged(ToolsTheme);
        }

        /// <summary>
        /// Rebuilds the general chart text paints from the current theme colors, the generic
        /// typeface and the configured font size. Every other handler that touches text calls this
        /// first so that _fontSize is current.
        /// </summary>
        private void UpdateForThemeChange()
        {
            // Reading the size here lets later text paints in the same refresh, such as the
            // density texts, use the new value. For example, if the setting changes from 12 to 14,
            // every ApplyTextPaint call after this line receives 14.
            _fontSize = _chartGenericConfiguration.FontSize;
            this.ApplyTextPaint(this.PaintText, ToolsTheme.HexDictionary[ThemeColorType.ChartText].ConvertToPlotColor(),
                TypefaceManager.GenericTypeFace, _fontSize);
            this.ApplyTextPaint(this.PaintStatusLabelText, ToolsTheme.HexDictionary[ThemeColorType.ChartStatusLabelText].ConvertToPlotColor(),
                TypefaceManager.GenericTypeFace, _fontSize);
            this.ApplyTextPaint(this.PaintStatusValueText, ToolsTheme.HexDictionary[ThemeColorType.ChartStatusValueText].ConvertToPlotColor(),
                TypefaceManager.GenericTypeFace, _fontSize);
            this.ApplyTextPaint(this.PaintRisingLineText, ToolsTheme.HexDictionary[ThemeColorType.ChartRisingLineText].ConvertToPlotColor(),
                TypefaceManager.GenericTypeFace, _fontSize);
            this.ApplyTextPaint(this.PaintFallingLineText, ToolsTheme.HexDictionary[ThemeColorType.ChartFallingLineText].ConvertToPlotColor(),
                TypefaceManager.GenericTypeFace, _fontSize);
            this.ApplyTextPaint(this.PaintLineLabelText, ToolsTheme.HexDictionary[ThemeColorType.ChartLineLabelText].ConvertToPlotColor(),
                TypefaceManager.GenericTypeFace, _fontSize);
            this.ApplyTextPaint(this.PaintHorizontalRayLabelText, ToolsTheme.HexDictionary[ThemeColorType.ChartHorizontalRayLabelText].ConvertToPlotColor(),
                TypefaceManager.GenericTypeFace, _fontSize);
            this.ApplyTextPaint(this.PaintLevelLabelText, ToolsTheme.HexDictionary[ThemeColorType.ChartLevelLabelText].ConvertToPlotColor(),
                TypefaceManager.GenericTypeFace, _fontSize);
            this.ApplyTextPaint(this.PaintSignalLabelText, ToolsTheme.HexDictionary[ThemeColorType.ChartSignalLineLabelText].ConvertToPlotColor(),
                TypefaceManager.GenericTypeFace, _fontSize);
            this.ApplyTextPaint(this.PaintTriggeredSignalLabelText, ToolsTheme.HexDictionary[ThemeColorType.ChartTriggeredSignalLabelText].ConvertToPlotColor(),
                TypefaceManager.GenericTypeFace, _fontSize);
            this.ApplyTextPaint(this.PaintRulerText, ToolsTheme.HexDictionary[ThemeColorType.ChartRulerText].ConvertToPlotColor(),
                TypefaceManager.GenericTypeFace, _fontSize);
            // Rising and falling text reuse the candle body colors instead of separate text
            // colors, so candle-related labels match the candle fills.
            this.ApplyTextPaint(this.PaintRisingText, ToolsTheme.HexDictionary[ThemeColorType.ChartCandleRisingBody].ConvertToPlotColor(),
                TypefaceManager.GenericTypeFace, _fontSize);
            this.ApplyTextPaint(this.PaintFallingText, ToolsTheme.HexDictionary[ThemeColorType.ChartCandleFallingBody].ConvertToPlotColor(),
                TypefaceManager.GenericTypeFace, _fontSize);
            // The crosshair label text belongs to this text group, while its background fill and
            // line are set in the full refresh and UpdateCrosshairForThemeChange.
            this.ApplyTextPaint(this.PaintCrosshairLabelText, ToolsTheme.HexDictionary[ThemeColorType.ChartCrosshairText].ConvertToPlotColor(),
                TypefaceManager.GenericTypeFace, _fontSize);
        }

        /// <summary>
        /// Full refresh of every paint, with colors read from the given theme. Text paints are
        /// first rebuilt through UpdateForThemeChange. After that come fixed-thickness strokes,
        /// fills, strokes using the configured drawn-line thickness, dashed and dotted strokes, the
        /// crosshair, the table and border paints, the indicator paints and finally the
        /// latest-trade colors.
        /// </summary>
        private void HandleFontSizeChanged(IToolsTheme toolsTheme)
        {
            // Run first so _fontSize is current before the density text paints further down are
            // configured with it.
            UpdateForThemeChange();

            // These strokes use fixed thicknesses, such as 1 for wick-colored lines and 2 for
            // ruler lines. Changing the drawn-lines setting leaves them as they are.
            this.ApplyLinePaint(this.PaintRisingLine, toolsTheme.HexDictionary[ThemeColorType.ChartCandleRisingWick].ConvertToPlotColor(), drawnLinesThickness: 1);
            this.ApplyLinePaint(this.PaintFallingLine, toolsTheme.HexDictionary[ThemeColorType.ChartCandleFallingWick].ConvertToPlotColor(), drawnLinesThickness: 1);
            this.ApplyLinePaint(this.PaintRisingRulerLine, toolsTheme.HexDictionary[ThemeColorType.ChartRulerLineLong].ConvertToPlotColor(), drawnLinesThickness: 2);
            this.ApplyLinePaint(this.PaintFallingRulerLine, toolsTheme.HexDictionary[ThemeColorType.ChartRulerLineShort].ConvertToPlotColor(), drawnLinesThickness: 2);

            ApplyFillPaint(this.PaintRising, toolsTheme.HexDictionary[ThemeColorType.ChartCandleRisingBody].ConvertToPlotColor());
            ApplyFillPaint(this.PaintFalling, toolsTheme.HexDictionary[ThemeColorType.ChartCandleFallingBody].ConvertToPlotColor());

            ApplyFillPaint(this.PaintRisingBody, toolsTheme.HexDictionary[ThemeColorType.ChartCandleRisingBody].ConvertToPlotColor());
            ApplyFillPaint(this.PaintFallingBody, toolsTheme.HexDictionary[ThemeColorType.ChartCandleFallingBody].ConvertToPlotColor());

            // Borders at 0.6 are drawn thinner than wicks at 1, so a body outline stays finer than
            // its wick.
            this.ApplyLinePaint(this.PaintRisingBorder, toolsTheme.HexDictionary[ThemeColorType.ChartCandleRisingBorder].ConvertToPlotColor(), drawnLinesThickness: 0.6f);
            this.ApplyLinePaint(this.PaintFallingBorder, toolsTheme.HexDictionary[ThemeColorType.ChartCandleFallingBorder].ConvertToPlotColor(), drawnLinesThickness: 0.6f);

            this.ApplyLinePaint(this.PaintRisingWick, toolsTheme.HexDictionary[ThemeColorType.ChartCandleRisingWick].ConvertToPlotColor(), drawnLinesThickness: 1);
            this.ApplyLinePaint(this.PaintFallingWick, toolsTheme.HexDictionary[ThemeColorType.ChartCandleFallingWick].ConvertToPlotColor(), drawnLinesThickness: 1);

            this.ApplyFillPaint(this.PaintRisingVolume, toolsTheme.HexDictionary[ThemeColorType.ChartRisingVolume].ConvertToPlotColor());

            this.ApplyFillPaint(this.PaintFallingVolume, toolsTheme.HexDictionary[ThemeColorType.ChartFallingVolume].ConvertToPlotColor());
            // User-drawn shapes (line, trend line, ray, level, rectangle, auto trends) take their
            // stroke width from the configured drawn-line thickness. This is why a thickness
            // change reruns this whole method.
            this.ApplyLinePaint(this._paintLine, toolsTheme.HexDictionary[ThemeColorType.ChartLine].ConvertToPlotColor(),
                drawnLinesThickness: _chartGenericConfiguration.DrawnLinesThickness);
            // The line label is a fill in the same ChartLine color as the stroke, so the label
            // matches its line.
            this.ApplyFillPaint(this._paintLineLabel, toolsTheme.HexDictionary[ThemeColorType.ChartLine].ConvertToPlotColor());
            this.ApplyLinePaint(this._paintTrendLine, toolsTheme.HexDictionary[ThemeColorType.ChartTrendLine].ConvertToPlotColor(),
                drawnLinesThickness: _chartGenericConfiguration.DrawnLinesThickness);
            this.ApplyLinePaint(this._paintHorizontalRay, toolsTheme.HexDictionary[ThemeColorType.ChartHorizontalRay].ConvertToPlotColor(),
                drawnLinesThickness: _chartGenericConfiguration.DrawnLinesThickness);
            this.ApplyFillPaint(this.PaintHorizontalRayLabelBackground, toolsTheme.HexDictionary[ThemeColorType.ChartHorizontalRayLabelBackground].ConvertToPlotColor());
            this.ApplyLinePaint(this._paintLevel, toolsTheme.HexDictionary[ThemeColorType.ChartLevel].ConvertToPlotColor(),
                drawnLinesThickness: _chartGenericConfiguration.DrawnLinesThickness);
            this.ApplyFillPaint(this.PaintLevelLabelBackground, toolsTheme.HexDictionary[ThemeColorType.ChartLevelLabelBackground].ConvertToPlotColor());
            this.ApplyLinePaint(this._paintRectangle, toolsTheme.HexDictionary[ThemeColorType.ChartRectangle].ConvertToPlotColor(),
                drawnLinesThickness: _chartGenericConfiguration.DrawnLinesThickness);
            this.ApplyFillPaint(this.PaintRectangleBackground, toolsTheme.HexDictionary[ThemeColorType.ChartRectangleBackground].ConvertToPlotColor());

            this.ApplyFillPaint(this.PaintRulerBackgroundLong, toolsTheme.HexDictionary[ThemeColorType.ChartRulerBackgroundLong].ConvertToPlotColor());
            this.ApplyFillPaint(this.PaintRulerBackgroundShort, toolsTheme.HexDictionary[ThemeColorType.ChartRulerBackgroundShort].ConvertToPlotColor());

            // Signal and signal-trend lines, triggered or not, are all dashed at the configured
            // thickness. Their state is told apart by color only.
            this.ApplyLinePaint(this._paintSignalLine, toolsTheme.HexDictionary[ThemeColorType.ChartSignalLine].ConvertToPlotColor(),
                drawnLinesThickness: _chartGenericConfiguration.DrawnLinesThickness, linePattern: LinePattern.Dashed);
            this.ApplyFillPaint(this._paintSignalLineLabel, toolsTheme.HexDictionary[ThemeColorType.ChartSignalLine].ConvertToPlotColor());
            this.ApplyLinePaint(this._paintTriggeredSignalLine, toolsTheme.HexDictionary[ThemeColorType.ChartTriggeredSignalLine].ConvertToPlotColor(),
                drawnLinesThickness: _chartGenericConfiguration.DrawnLinesThickness, linePattern: LinePattern.Dashed);

            this.ApplyLinePaint(this._paintSignalTrendLine, toolsTheme.HexDictionary[ThemeColorType.ChartSignalTrendLine].ConvertToPlotColor(),
                drawnLinesThickness: _chartGenericConfiguration.DrawnLinesThickness, linePattern: LinePattern.Dashed);
            this.ApplyLinePaint(this._paintTriggeredSignalTrendLine, toolsTheme.HexDictionary[ThemeColorType.ChartTriggeredSignalTrendLine].ConvertToPlotColor(),
                drawnLinesThickness: _chartGenericConfiguration.DrawnLinesThickness, linePattern: LinePattern.Dashed);

            // Configured as a fill rather than a stroke, and colored from the order-book
            // auto-level theme entry rather than a chart entry.
            this.ApplyFillPaint(this._paintAutoLevelLine, toolsTheme.HexDictionary[ThemeColorType.OrderBookAutoLevel].ConvertToPlotColor());

            this.ApplyLinePaint(this._paintAutoTrendsLine, toolsTheme.HexDictionary[ThemeColorType.ChartAutoTrendsLine].ConvertToPlotColor(),
                drawnLinesThickness: _chartGenericConfiguration.DrawnLinesThickness);
            this.ApplyLinePaint(this._paintMarker, toolsTheme.HexDictionary[ThemeColorType.ChartMarkerMain].ConvertToPlotColor(),
                drawnLinesThickness: 2);
            // A fixed white fill passed through SetTransparency(80). It does not depend on the
            // theme.
            this.ApplyFillPaint(this._paintFillWhite, ScottPlot.Colors.White.SetTransparency(80));
            // The two private transparent line paints are dotted at thickness 2 in the wick
            // colors. They have no public accessor.
            this.ApplyLinePaint(PaintRisingLineTransparent,
                toolsTheme.HexDictionary[ThemeColorType.ChartCandleRisingWick].ConvertToPlotColor(),
                drawnLinesThickness: 2,
                linePattern: LinePattern.Dotted);
            this.ApplyLinePaint(PaintFallingLineTransparent,
                toolsTheme.HexDictionary[ThemeColorType.ChartCandleFallingWick].ConvertToPlotColor(),
                drawnLinesThickness: 2,
                linePattern: LinePattern.Dotted);
            // Screener levels are thin fixed strokes of width 1. The density text and background
            // pairs that follow reuse _fontSize, which is already current from the call at the top
            // of this method.
            this.ApplyLinePaint(this.PaintScreenerBuyLevel, toolsTheme.HexDictionary[ThemeColorType.ChartScreenerBuyLevel].ConvertToPlotColor(), drawnLinesThickness: 1);
            this.ApplyLinePaint(this.PaintScreenerSellLevel, toolsTheme.HexDictionary[ThemeColorType.ChartScreenerSellLevel].ConvertToPlotColor(), drawnLinesThickness: 1);
            // The parameterless font-size handler repeats these text calls, so the density texts
            // also follow a font-size-only change.
            this.ApplyTextPaint(this.PaintScreenerBuyDensityText, toolsTheme.HexDictionary[ThemeColorType.ChartScreenerBuyDensityText].ConvertToPlotColor(),
                TypefaceManager.GenericTypeFace, _fontSize);
            this.ApplyFillPaint(this.PaintScreenerBuyDensityBackground, toolsTheme.HexDictionary[ThemeColorType.ChartScreenerBuyDensityBackground].ConvertToPlotColor());
            this.ApplyTextPaint(this.PaintScreenerSellDensityText, toolsTheme.HexDictionary[ThemeColorType.ChartScreenerSellDensityText].ConvertToPlotColor(),
                TypefaceManager.GenericTypeFace, _fontSize);
            this.ApplyFillPaint(this.PaintScreenerSellDensityBackground, toolsTheme.HexDictionary[ThemeColorType.ChartScreenerSellDensityBackground].ConvertToPlotColor());
            this.ApplyFillPaint(this.PaintHeatmapLongLine, toolsTheme.HexDictionary[ThemeColorType.ChartHeatmapLongLine].ConvertToPlotColor());
            this.ApplyFillPaint(this.PaintHeatmapShortLine, toolsTheme.HexDictionary[ThemeColorType.ChartHeatmapShortLine].ConvertToPlotColor());
            this.ApplyTextPaint(this.PaintHeatmapBuyDensityText, toolsTheme.HexDictionary[ThemeColorType.ChartHeatmapBuyDensityText].ConvertToPlotColor(),
                TypefaceManager.GenericTypeFace, _fontSize);
            this.ApplyFillPaint(this.PaintHeatmapBuyDensityBackground, toolsTheme.HexDictionary[ThemeColorType.ChartHeatmapBuyDensityBackground].ConvertToPlotColor());
            this.ApplyTextPaint(this.PaintHeatmapSellDensityText, toolsTheme.HexDictionary[ThemeColorType.ChartHeatmapSellDensityText].ConvertToPlotColor(),
                TypefaceManager.GenericTypeFace, _fontSize);
            this.ApplyFillPaint(this.PaintHeatmapSellDensityBackground, toolsTheme.HexDictionary[ThemeColorType.ChartHeatmapSellDensityBackground].ConvertToPlotColor());

            // Position zones and labels are fills. Only the long and short position lines below
            // are strokes, dotted at width 2.
            ApplyFillPaint(this.PaintPositionLongZone, toolsTheme.HexDictionary[ThemeColorType.ChartPositionLongZone].ConvertToPlotColor());
            ApplyFillPaint(this.PaintPositionShortZone, toolsTheme.HexDictionary[ThemeColorType.ChartPositionShortZone].ConvertToPlotColor());
            this.ApplyLinePaint(this.PaintPositionLongLine, toolsTheme.HexDictionary[ThemeColorType.ChartPositionLongLine].ConvertToPlotColor(),
                drawnLinesThickness: 2, linePattern: LinePattern.Dotted);
            this.ApplyLinePaint(this.PaintPositionShortLine, toolsTheme.HexDictionary[ThemeColorType.ChartPositionShortLine].ConvertToPlotColor(),
                drawnLinesThickness: 2, linePattern: LinePattern.Dotted);
            ApplyFillPaint(this.PaintPositionLongLabel, toolsTheme.HexDictionary[ThemeColorType.ChartPositionLongLabel].ConvertToPlotColor());
            ApplyFillPaint(this.PaintPositionShortLabel, toolsTheme.HexDictionary[ThemeColorType.ChartPositionShortLabel].ConvertToPlotColor());
            ApplyFillPaint(this.PaintBuyFilledOrder, toolsTheme.HexDictionary[ThemeColorType.ChartFilledBuyOrder].ConvertToPlotColor());
            ApplyFillPaint(this.PaintSellFilledOrder, toolsTheme.HexDictionary[ThemeColorType.ChartFilledSellOrder].ConvertToPlotColor());
            ApplyFillPaint(this.PaintPositionLongPercent, toolsTheme.HexDictionary[ThemeColorType.ChartPositionLongPercent].ConvertToPlotColor());
            ApplyFillPaint(this.PaintPositionShortPercent, toolsTheme.HexDictionary[ThemeColorType.ChartPositionShortPercent].ConvertToPlotColor());
            ApplyFillPaint(this.PaintPositionLongVolume, toolsTheme.HexDictionary[ThemeColorType.ChartPositionLongVolume].ConvertToPlotColor());
            ApplyFillPaint(this.PaintPositionShortVolume, toolsTheme.HexDictionary[ThemeColorType.ChartPositionShortVolume].ConvertToPlotColor());
            ApplyFillPaint(this.PaintHorizontalVolume, toolsTheme.HexDictionary[ThemeColorType.ChartHorizontalVolumes].ConvertToPlotColor());
            // The volume profile line follows the configured drawn-line thickness, unlike most
            // indicator strokes here, which use fixed widths.
            this.ApplyLinePaint(this.PaintHorizontalVolumeProfileLine, toolsTheme.HexDictionary[ThemeColorType.ChartHorizontalVolumeProfileLine].ConvertToPlotColor(),
                drawnLinesThickness: _chartGenericConfiguration.DrawnLinesThickness);
            ApplyFillPaint(this.PaintHorizontalVolumeProfileBars, toolsTheme.HexDictionary[ThemeColorType.ChartHorizontalVolumeProfileBars].ConvertToPlotColor());
            ApplyFillPaint(this.PaintCrosshairLabel, toolsTheme.HexDictionary[ThemeColorType.ChartCrosshair].ConvertToPlotColor());

            // Rebuilds the crosshair line with the current style and thickness, so a theme change
            // also recolors it. The crosshair-settings handler calls the same method on its own.
            UpdateCrosshairForThemeChange();

            ApplyFillPaint(this.PaintPrimaryNatrTable, toolsTheme.HexDictionary[ThemeColorType.ChartNatrPrimaryTable].ConvertToPlotColor());
            ApplyFillPaint(this.PaintSecondaryNatrTable, toolsTheme.HexDictionary[ThemeColorType.ChartNatrSecondaryTable].ConvertToPlotColor());
            ApplyFillPaint(this.PaintNatrHighValue, toolsTheme.HexDictionary[ThemeColorType.ChartNatrHighValue].ConvertToPlotColor());
            // The border uses the fixed grey constant BorderColorHex rather than a theme entry, so
            // it looks the same in every theme.
            this.ApplyLinePaint(this.PaintBorder, BorderColorHex.ConvertToPlotColor(), drawnLinesThickness: 2, linePattern: LinePattern.Solid);

            // RSI indicator paints
            this.ApplyLinePaint(this.PaintRsiLine, toolsTheme.HexDictionary[ThemeColorType.ChartRsiLine].ConvertToPlotColor(), drawnLinesThickness: 1.5f);
            this.ApplyLinePaint(this.PaintRsiMaLine, toolsTheme.HexDictionary[ThemeColorType.ChartRsiMaLine].ConvertToPlotColor(), drawnLinesThickness: 1.2f);
            this.ApplyLinePaint(this.PaintRsiOverboughtLine, toolsTheme.HexDictionary[ThemeColorType.ChartRsiOverboughtLine].ConvertToPlotColor(), drawnLinesThickness: 1.0f);
            this.ApplyLinePaint(this.PaintRsiOversoldLine, toolsTheme.HexDictionary[ThemeColorType.ChartRsiOversoldLine].ConvertToPlotColor(), drawnLinesThickness: 1.0f);
            this.ApplyLinePaint(this.PaintRsiMidline, toolsTheme.HexDictionary[ThemeColorType.ChartRsiMidline].ConvertToPlotColor(), drawnLinesThickness: 1.0f);
            this.ApplyFillPaint(this.PaintRsiBandFill, toolsTheme.HexDictionary[ThemeColorType.ChartRsiBandFill].ConvertToPlotColor());
            this.ApplyLinePaint(this.PaintRsiAxis, toolsTheme.HexDictionary[ThemeColorType.ChartRsiAxis].ConvertToPlotColor(), drawnLinesThickness: 1.0f);
            // Open interest line and axis use the same 1.5 and 1.0 widths as the RSI main line and
            // axis.
            this.ApplyLinePaint(this.PaintOpenInterestLine, toolsTheme.HexDictionary[ThemeColorType.ChartOpenInterestLine].ConvertToPlotColor(), drawnLinesThickness: 1.5f);
            this.ApplyLinePaint(this.PaintOpenInterestAxis, toolsTheme.HexDictionary[ThemeColorType.ChartOpenInterestAxis].ConvertToPlotColor(), drawnLinesThickness: 1.0f);
            
            // Open Interest histogram paints
            this.ApplyFillPaint(this.PaintOpenInterestHistogramRising, toolsTheme.HexDictionary[ThemeColorType.ChartOpenInterestHistogramRising].ConvertToPlotColor());
            // Open interest histogram bars are fills in separate rising and falling theme colors.
            this.ApplyFillPaint(this.PaintOpenInterestHistogramFalling, toolsTheme.HexDictionary[ThemeColorType.ChartOpenInterestHistogramFalling].ConvertToPlotColor());
            
            // Stochastic indicator paints
            this.ApplyLinePaint(this.PaintStochasticKLine, toolsTheme.HexDictionary[ThemeColorType.ChartStochasticKLine].ConvertToPlotColor(), drawnLinesThickness: 1.5f);
            // Stochastic paints mirror the RSI set: %K at 1.5, %D at 1.2, and guides, band and
            // axis at 1.0 or as fill.
            this.ApplyLinePaint(this.PaintStochasticDLine, toolsTheme.HexDictionary[ThemeColorType.ChartStochasticDLine].ConvertToPlotColor(), drawnLinesThickness: 1.2f);
            this.ApplyLinePaint(this.PaintStochasticOverboughtLine, toolsTheme.HexDictionary[ThemeColorType.ChartStochasticOverboughtLine].ConvertToPlotColor(), drawnLinesThickness: 1.0f);
            this.ApplyLinePaint(this.PaintStochasticOversoldLine, toolsTheme.HexDictionary[ThemeColorType.ChartStochasticOversoldLine].ConvertToPlotColor(), drawnLinesThickness: 1.0f);
            this.ApplyLinePaint(this.PaintStochasticMidline, toolsTheme.HexDictionary[ThemeColorType.ChartStochasticMidline].ConvertToPlotColor(), drawnLinesThickness: 1.0f);
            this.ApplyFillPaint(this.PaintStochasticBandFill, toolsTheme.HexDictionary[ThemeColorType.ChartStochasticBandFill].ConvertToPlotColor());
            this.ApplyLinePaint(this.PaintStochasticAxis, toolsTheme.HexDictionary[ThemeColorType.ChartStochasticAxis].ConvertToPlotColor(), drawnLinesThickness: 1.0f);

            // Latest trade arrow colors
            LatestTradeBuyColor = toolsTheme.HexDictionary[ThemeColorType.ChartCandleRisingBody].ConvertToPlotColor();
            // The latest-trade colors reuse the candle body colors. They are plain settable
            // properties, so a value set from outside lasts only until the next full refresh
            // overwrites it.
            LatestTradeSellColor = toolsTheme.HexDictionary[ThemeColorType.ChartCandleFallingBody].ConvertToPlotColor();
        }

        /// <summary>
        /// Maps the configured crosshair line style to a dash pattern and rebuilds the crosshair
        /// line paint with that pattern, the theme's crosshair line color and the configured
        /// crosshair thickness.
        /// </summary>
        private void UpdateCrosshairForThemeChange()
        {
            // Solid, Dashed and Dots map to ScottPlot's built-in patterns. DashDots uses the
            // custom Dash_Dot pattern. Any other enum value falls back to Solid, so an unexpected
            // style still draws a line.
            LinePattern dynamicLinePattern = _chartGenericConfiguration.CrosshairLineStyleConfigurationModel.Type switch
            {
                CrosshairLineStyle.Solid => LinePattern.Solid,
                CrosshairLineStyle.Dashed => LinePattern.Dashed,
                CrosshairLineStyle.DashDots => Dash_Dot,
                CrosshairLineStyle.Dots => LinePattern.Dotted,
                _ => LinePattern.Solid
            };

            // Color comes from the ToolsTheme property rather than a passed-in theme, so this
            // method can be called on its own from the crosshair-settings handler.
            this.ApplyLinePaint(this.PaintCrosshairLine, ToolsTheme.HexDictionary[ThemeColorType.ChartCrosshairLine].ConvertToPlotColor(), dynamicLinePattern, _chartGenericConfiguration.CrosshairLineThickness);
        }
        #endregion

        /// <summary>
        /// Lazily creates one shared palette. The first call's theme and configuration are used.
        /// Later calls return that same object and ignore their arguments.
        /// </summary>
        public static ChartPalette Instance(IToolsTheme toolsTheme, AppConfiguration appConfiguration) =>
            _instance ??= new(toolsTheme, appConfiguration);
        /// <summary>
        /// Exposes the theme the palette is bound to, so callers can look up colors that have no
        /// dedicated paint.
        /// </summary>
        public IToolsTheme GetToolsTheme => ToolsTheme;
        /// <summary>
        /// The marker style is the same object every time and is not refreshed on theme change.
        /// </summary>
        public MarkerStyle MarkerStyle => _markerStyle;
        /// <summary>
        /// Accessors return the same paint objects every time. A renderer may cache one, and later
        /// refreshes change that object's settings in place.
        /// </summary>
        public SKPaint PaintLine => _paintLine;
        public SKPaint PaintLineLabel => _paintLineLabel;

        public SKPaint PaintSignalLine => _paintSignalLine;
        public SKPaint PaintSignalLineLabel => _paintSignalLineLabel;
        public SKPaint PaintTriggeredSignalLine => _paintTriggeredSignalLine;

        public SKPaint PaintSignalTrendLine => _paintSignalTrendLine;
        public SKPaint PaintTriggeredSignalTrendLine => _paintTriggeredSignalTrendLine;

        public SKPaint PaintAutoLevelLine => _paintAutoLevelLine;
        public SKPaint PaintAutoTrendsLine => _paintAutoTrendsLine;

        public SKPaint PaintMarker => _paintMarker;

        public SKPaint PaintRising => _paintRising;
        public SKPaint PaintRisingLineText => _paintRisingLineText;

        public SKPaint PaintRisingLine => _paintRisingLine;
        public SKPaint PaintFalling => _paintFalling;
        public SKPaint PaintFallingLineText => _paintFallingLineText;
        public SKPaint PaintFallingLine => _paintFallingLine;


        public SKPaint PaintRisingBody => _paintRisingBody;
        public SKPaint PaintFallingBody => _paintFallingBody;


        public SKPaint PaintRisingBorder => _paintRisingBorder;
        public SKPaint PaintFallingBorder => _paintFallingBorder;


        public SKPaint PaintRisingWick => _paintRisingWick;
        public SKPaint PaintFallingWick => _paintFallingWick;

        public SKPaint PaintTrendLine => _paintTrendLine;
        public SKPaint PaintHorizontalRay => _paintHorizontalRay;
        public SKPaint PaintHorizontalRayLabelText => _paintHorizontalRayLabelText;
        public SKPaint PaintHorizontalRayLabelBackground => _paintHorizontalRayLabelBackground;
        public SKPaint PaintLevel => _paintLevel;
        public SKPaint PaintLevelLabelText => _paintLevelLabelText;
        public SKPaint PaintLevelLabelBackground => _paintLevelLabelBackground;
        public SKPaint PaintRectangle => _paintRectangle;
        public SKPaint PaintRectangleBackground => _paintRectangleBackground;



        public SKPaint PaintStatusLabelText => _paintStatusLabelText;
        public SKPaint PaintStatusValueText => _paintStatusValueText;
        public SKPaint PaintScreenerBuyDensityText => _paintScreenerBuyDensityText;
        public SKPaint PaintScreenerBuyDensityBackground => _paintScreenerBuyDensityBackground;
        public SKPaint PaintScreenerSellDensityText => _paintScreenerSellDensityText;
        public SKPaint PaintScreenerSellDensityBackground => _paintScreenerSellDensityBackground;
        public SKPaint PaintHeatmapBuyDensityText => _paintHeatmapBuyDensityText;
        public SKPaint PaintHeatmapBuyDensityBackground => _paintHeatmapBuyDensityBackground;
        public SKPaint PaintHeatmapSellDensityText => _paintHeatmapSellDensityText;
        public SKPaint PaintHeatmapSellDensityBackground => _paintHeatmapSellDensityBackground;
        public SKPaint PaintHeatmapLongLine => _paintHeatmapLongLine;
        public SKPaint PaintHeatmapShortLine => _paintHeatmapShortLine;
        public SKPaint PaintPositionLongZone => _paintPositionLongZone;
        public SKPaint PaintPositionShortZone => _paintPositionShortZone;
        public SKPaint PaintPositionLongLine => _paintPositionLongLine;
        public SKPaint PaintPositionShortLine => _paintPositionShortLine;
        public SKPaint PaintPositionLongPercent => _paintPositionLongPercent;
        public SKPaint PaintPositionShortPercent => _paintPositionShortPercent;
        public SKPaint PaintPositionLongLabel => _paintPositionLongLabel;
        public SKPaint PaintPositionShortLabel => _paintPositionShortLabel;
        public SKPaint PaintBuyFilledOrder => _paintBuyFilledOrder;
        public SKPaint PaintSellFilledOrder => _paintSellFilledOrder;
        public SKPaint PaintPositionLongVolume => _paintPositionLongVolume;
        public SKPaint PaintPositionShortVolume => _paintPositionShortVolume;
        public SKPaint PaintFallingRulerLine => _paintFallingRulerLine;
        public SKPaint PaintFallingVolume => _paintFallingVolume;
        /// <summary>
        /// The remaining paints are each declared next to their accessor. They are configured in
        /// the same handlers as the fields above.
        /// </summary>
        private readonly SKPaint _paintRisingVolume = new();
        public SKPaint PaintRisingVolume => _paintRisingVolume;
        private readonly SKPaint _paintRisingRulerLine = new();
        public SKPaint PaintRisingRulerLine => _paintRisingRulerLine;
        private readonly SKPaint _paintFillWhite = new();
        public SKPaint PaintFillWhite => _paintFillWhite;
        private readonly SKPaint _paintRisingLineTransparent = new();
        /// <summary>
        /// The transparent line paints have private accessors, so only this class can reach them.
        /// </summary>
        private SKPaint PaintRisingLineTransparent => _paintRisingLineTransparent;
        private readonly SKPaint _paintFallingLineTransparent = new();
        private SKPaint PaintFallingLineTransparent => _paintFallingLineTransparent;
        private readonly SKPaint _paintCrosshairLabel = new();
        /// <summary>
        /// The crosshair label, line and label text paints are set in three places: the fill in the
        /// full refresh, the line in UpdateCrosshairForThemeChange, and the text in
        /// UpdateForThemeChange.
        /// </summary>
        public SKPaint PaintCrosshairLabel => _paintCrosshairLabel;
        private readonly SKPaint _paintCrosshairLine = new();
        public SKPaint PaintCrosshairLine => _paintCrosshairLine;
        private readonly SKPaint _paintCrosshairLabelText = new();
        public SKPaint PaintCrosshairLabelText => _paintCrosshairLabelText;
        private readonly SKPaint _paintHorizontalVolume = new();
        public SKPaint PaintHorizontalVolume => _paintHorizontalVolume;
        private readonly SKPaint _paintHorizontalVolumeProfileLine = new();
        public SKPaint PaintHorizontalVolumeProfileLine => _paintHorizontalVolumeProfileLine;
        private readonly SKPaint _paintHorizontalVolumeProfileBars = new();
        public SKPaint PaintHorizontalVolumeProfileBars => _paintHorizontalVolumeProfileBars;
        private readonly SKPaint _paintPrimaryNatrTable = new();
        public SKPaint PaintPrimaryNatrTable => _paintPrimaryNatrTable;
        private readonly SKPaint _paintSecondaryNatrTable = new();
        public SKPaint PaintSecondaryNatrTable => _paintSecondaryNatrTable;
        private readonly SKPaint _paintBorder = new();
        public SKPaint PaintBorder => _paintBorder;
        private readonly SKPaint _paintNatrHighValue = new();
        public SKPaint PaintNatrHighValue => _paintNatrHighValue;

        // RSI indicator paints
        private readonly SKPaint _paintRsiLine = new();
        public SKPaint PaintRsiLine => _paintRsiLine;
        private readonly SKPaint _paintRsiMaLine = new();
        public SKPaint PaintRsiMaLine => _paintRsiMaLine;
        private readonly SKPaint _paintRsiOverboughtLine = new();
        public SKPaint PaintRsiOverboughtLine => _paintRsiOverboughtLine;
        private readonly SKPaint _paintRsiOversoldLine = new();
        public SKPaint PaintRsiOversoldLine => _paintRsiOversoldLine;
        private readonly SKPaint _paintRsiMidline = new();
        public SKPaint PaintRsiMidline => _paintRsiMidline;
        private readonly SKPaint _paintRsiBandFill = new();
        public SKPaint PaintRsiBandFill => _paintRsiBandFill;
        private readonly SKPaint _paintRsiAxis = new();
        public SKPaint PaintRsiAxis => _paintRsiAxis;
        
        // Open Interest indicator paints
        private readonly SKPaint _paintOpenInterestLine = new();
        public SKPaint PaintOpenInterestLine => _paintOpenInterestLine;
        private readonly SKPaint _paintOpenInterestAxis = new();
        public SKPaint PaintOpenInterestAxis => _paintOpenInterestAxis;
        private readonly SKPaint _paintOpenInterestHistogramRising = new();
        public SKPaint PaintOpenInterestHistogramRising => _paintOpenInterestHistogramRising;
        private readonly SKPaint _paintOpenInterestHistogramFalling = new();
        public SKPaint PaintOpenInterestHistogramFalling => _paintOpenInterestHistogramFalling;
        
        // Stochastic indicator paints
        private readonly SKPaint _paintStochasticKLine = new();
        public SKPaint PaintStochasticKLine => _paintStochasticKLine;
        private readonly SKPaint _paintStochasticDLine = new();
        public SKPaint PaintStochasticDLine => _paintStochasticDLine;
        private readonly SKPaint _paintStochasticOverboughtLine = new();
        public SKPaint PaintStochasticOverboughtLine => _paintStochasticOverboughtLine;
        private readonly SKPaint _paintStochasticOversoldLine = new();
        public SKPaint PaintStochasticOversoldLine => _paintStochasticOversoldLine;
        private readonly SKPaint _paintStochasticMidline = new();
        public SKPaint PaintStochasticMidline => _paintStochasticMidline;
        private readonly SKPaint _paintStochasticBandFill = new();
        public SKPaint PaintStochasticBandFill => _paintStochasticBandFill;
        private readonly SKPaint _paintStochasticAxis = new();
        public SKPaint PaintStochasticAxis => _paintStochasticAxis;
        /// <summary>
        /// General chart text paint. It is rebuilt with the configured font size whenever
        /// UpdateForThemeChange runs.
        /// </summary>
        private readonly SKPaint _paintText = new();
        public SKPaint PaintText => _paintText;
        private readonly SKPaint _paintLineLabelText = new();

        public SKPaint PaintLineLabelText => _paintLineLabelText;
        private readonly SKPaint _paintSignalLabelText = new();

        public SKPaint PaintSignalLabelText => _paintSignalLabelText;
        private readonly SKPaint _paintTriggeredSignalLabelText = new();

        public SKPaint PaintTriggeredSignalLabelText => _paintTriggeredSignalLabelText;
        private readonly SKPaint _paintRulerText = new();

        public SKPaint PaintRulerText => _paintRulerText;
        /// <summary>
        /// Ruler background fills, a long and a short variant, paired with the ruler line strokes
        /// configured at width 2.
        /// </summary>
        private readonly SKPaint _paintRulerBackgroundLong = new();

        public SKPaint PaintRulerBackgroundLong => _paintRulerBackgroundLong;
        private readonly SKPaint _paintRulerBackgroundShort = new();

        public SKPaint PaintRulerBackgroundShort => _paintRulerBackgroundShort;
        private readonly SKPaint _paintRisingText = new();

        public SKPaint PaintRisingText => _paintRisingText;
        private readonly SKPaint _paintFallingText = new();

        public SKPaint PaintFallingText => _paintFallingText;
        /// <summary>
        /// Screener level strokes, both fixed at width 1 in their own buy and sell colors.
        /// </summary>
        private readonly SKPaint _paintScreenerBuyLevel = new();

        public SKPaint PaintScreenerBuyLevel => _paintScreenerBuyLevel;
        private readonly SKPaint _paintScreenerSellLevel = new();

        public SKPaint PaintScreenerSellLevel => _paintScreenerSellLevel;
        
        // Latest trade arrow colors
        public ScottPlot.Color LatestTradeBuyColor { get; set; }
        /// <summary>
        /// Sell-side latest-trade color, set from the falling candle body color on each full
        /// refresh.
        /// </summary>
        public ScottPlot.Color LatestTradeSellColor { get; set; }
        
        /// <summary>
        /// Fixed grey for PaintBorder, converted to a plot color in the full refresh.
        /// </summary>
        private const string BorderColorHex = "#808080";

        /// <summary>
        /// Custom dash pattern for the DashDots crosshair style. The intervals alternate drawn and
        /// gap lengths of 8, 4, 2 and 4, which gives a long dash, a gap, a short dash and a gap,
        /// repeating every 18 units from phase 0.
        /// </summary>
        private static readonly LinePattern Dash_Dot = new(new float[] { 8, 4, 2, 4 }, 0, "&8-&4.&2.&4&");
    }
}
