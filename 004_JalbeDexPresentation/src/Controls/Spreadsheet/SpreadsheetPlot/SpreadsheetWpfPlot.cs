/*
 * Configures a ScottPlot WPF control as the spreadsheet surface with hidden tick labels. Two span
 * rules fix the visible vertical span to a value derived from the control height and the font
 * multiplier, and a boundary rule keeps scrolling between the header and the last row. The
 * constructor builds the interaction and the rules, then applies colors, limits and empty tick
 * generators, and subscribes to axis-limit changes so the hovered Y coordinate keeps reaching the
 * shared adapter. The row count is cached, so the boundary is recomputed only when it changes.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Hotkeys;
using JalbeDex.Presentation.Controls.CommonWpfPlot;
using JalbeDex.Presentation.Controls.CommonWpfPlot.Utilities;
using JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetBase;
using JalbeDex.Presentation.Controls.Spreadsheet.Utilities;
using ScottPlot;
using ScottPlot.AxisRules;
using ScottPlot.TickGenerators;
using ScottPlot.WPF;

namespace JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetPlot;

public sealed class SpreadsheetWpfPlot : BaseCommonWpfPlot
{
    #region Fields

    private readonly MaximumBoundary _maximumAxisBoundaryRule;
    private double? _savedSpreadsheetChartSpanRatio;
    private int _cachedRowsCount;
    private readonly MaximumSpan _overallMaximumSpanAxisRule;
    private readonly MinimumSpan _minimumSpanAxisRule;
    private readonly SpreadsheetAdapter _adapter;

    #endregion

    #region Properties

    /// <summary>
    /// Setting this also assigns the base class's BaseCommonInteraction, so the key handlers below
    /// reach this same instance.
    /// </summary>
    public BaseSpreadsheetInteraction BaseSpreadsheetInteraction
    {
        get;
        protected init
        {
            field = value;
            BaseCommonInteraction = value;
        }
    }

    #endregion

    #region Constructors

    public SpreadsheetWpfPlot(
        HotkeysGroup hotkeysGroup,
        SpreadsheetAdapter adapter)
    {
        _adapter = adapter;
        BaseSpreadsheetInteraction = new BaseSpreadsheetInteraction(this, hotkeysGroup, adapter);
        _overallMaximumSpanAxisRule =
            new MaximumSpan(Plot.Axes.Bottom, Plot.Axes.Left, PlotUtilities.EdgeValue,
                SpreadsheetUtilities.DefaultSpreadsheetChartPriceHeight);
        _minimumSpanAxisRule =
            new MinimumSpan(Plot.Axes.Bottom, Plot.Axes.Left, PlotUtilities.EdgeValue,
                SpreadsheetUtilities.DefaultSpreadsheetChartPriceHeight);
        // ApplyLimits, called later in this constructor, replaces these initial limits through
        // CalculateLimits.
        _maximumAxisBoundaryRule = new MaximumBoundary(Plot.Axes.Top, Plot.Axes.Left,
            new AxisLimits(0, 0, -74d, 0));

        // Any existing rules are removed so that only these three constrain the axes.
        Plot.Axes.Rules.Clear();
        Plot.Axes.Rules.Add(_overallMaximumSpanAxisRule);
        Plot.Axes.Rules.Add(_minimumSpanAxisRule);
        Plot.Axes.Rules.Add(_maximumAxisBoundaryRule);

        ApplyThemeColors();

        ApplyLimits();
        InitChart();
        Plot.RenderManager.AxisLimitsChanged += OnAxisLimitsChanged;
    }

    #endregion

    #region Methods

    private void ResetLimits()
    {
        _savedSpreadsheetChartSpanRatio =
            SpreadsheetUtilities.HeaderCoordinatesHeight;

        CalculateLimits();

        // Scrolls to the top: the upper limit sits at the header height and the lower limit
        // exactly one span below it.
        Plot.Axes.SetLimits(default, default,
            _savedSpreadsheetChartSpanRatio.Value - _overallMaximumSpanAxisRule.YSpan,
            _savedSpreadsheetChartSpanRatio.Value);
    }

    private void CalculateLimits()
    {
        _cachedRowsCount = _adapter.RowsCount;

        // With fewer rows than the span, the bound becomes the span minus the header height. For
        // example, YSpan 20 and 5 rows give a lower bound of -(20 - header height), which equals
        // the window ResetLimits sets, so no scrolling is possible. With 50 rows the lower bound
        // is -50.
        var thresholdMaxY = Math.Max(_cachedRowsCount, _overallMaximumSpanAxisRule.YSpan);

        if (_overallMaximumSpanAxisRule.YSpan > _cachedRowsCount)
            thresholdMaxY -= SpreadsheetUtilities.HeaderCoordinatesHeight;

        _maximumAxisBoundaryRule.Limits = new AxisLimits(0, 0, -thresholdMaxY,
            SpreadsheetUtilities.HeaderCoordinatesHeight);
    }

    protected override void SetYSpanRule(double height)
    {
        // Height divided by twice SpanMultiplier, then scaled by the font multiplier. Both span
        // rules get the same value, so the span is fixed exactly, and ResetLimits then returns the
        // view to the top after every resize.
        var newChartSpanRatio =
            height / (PlotUtilities.SpanMultiplier * 2f) * _adapter.FontSizeMult;

        _overallMaximumSpanAxisRule.YSpan = newChartSpanRatio;
        _minimumSpanAxisRule.YSpan = newChartSpanRatio;

        ResetLimits();
    }

    public void ApplyFontChanges()
    {
        // Without a saved height there is nothing to rescale, so only a refresh happens.
        if (SavedHeight.HasValue) SetYSpanRule(SavedHeight.Value);

        Refresh();
    }

    protected override void CheckKeyboardFocus()
    {
        base.CheckKeyboardFocus();
    }

    private void InitChart()
    {
        Plot.Axes.Bottom.TickGenerator = new EmptyTickGenerator();
        Plot.Axes.Left.TickGenerator = new EmptyTickGenerator();
    }

    public override void ApplyThemeColors()
    {
        var toolsTheme = _adapter.ToolsTheme;
        var figureBackgroundColor =
            PlotUtilities.ConvertToPlotColor(toolsTheme.HexDictionary[ThemeColorType.SpreadsheetBackground]);
        // This reads the same background key as the figure, so the grid lines blend into the
        // background.
        var axisColor = PlotUtilities.ConvertToPlotColor(toolsTheme.HexDictionary[ThemeColorType.SpreadsheetBackground]);

        Plot.FigureBackground.Color = figureBackgroundColor;
        Plot.Axes.DefaultGrid.LineColor = axisColor;
        Plot.FigureBackground.Color = figureBackgroundColor;
        Plot.Axes.DefaultGrid.LineColor = axisColor;
    }

    public void ApplyBoundary()
    {
        // Unlike ApplyLimits, this only moves the scroll bound and never moves the view.
        if (_adapter.RowsCount != _cachedRowsCount) CalculateLimits();
    }

    public void ApplyLimits()
    {
        ResetLimits();
    }

    public void UpdateHighlightedPrice()
    {
        // Runs only while the mouse is over the control. OnAxisLimitsChanged calls it again, so
        // the value also follows scrolling without any mouse movement.
        if (IsMouseOver)
            _adapter.HighlightedYCoordinate =
                BaseSpreadsheetInteraction.GetMouseCoordinates(null, null).Y;
    }

    protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
    {
        BaseCommonInteraction.KeyDown(e.Key);
    }

    protected override void OnKeyUp(System.Windows.Input.KeyEventArgs e)
    {
        BaseCommonInteraction.KeyUp(e.Key);
    }

    private void OnAxisLimitsChanged(object? sender, RenderDetails e)
    {
        UpdateHighlightedPrice();
    }

    #endregion
}
