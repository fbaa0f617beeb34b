/*
 * Hosts the screener map plot. It wires a ScreenerMapInteraction as both the screener and the
 * common interaction, and replaces ScottPlot's axis rules with one minimum and one maximum span
 * rule. It also clears the built-in user action responses, hides the benchmark, applies theme
 * colours and sets custom ticks on the left axis only. The Y span is recomputed from the control
 * height and the adapter's font scale, and ApplyFontChanges reapplies it from the saved height
 * when one exists.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Themes;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Hotkeys;
using JalbeDex.Presentation.Controls.CommonWpfPlot;
using JalbeDex.Presentation.Controls.CommonWpfPlot.Utilities;
using JalbeDex.Presentation.Controls.Screener.ScreenerBase;
using ScottPlot;
using ScottPlot.AxisRules;
using ScottPlot.TickGenerators;

namespace JalbeDex.Presentation.Controls.Screener.ScreenerMap;

public sealed class ScreenerMapWpfPlot : BaseCommonWpfPlot
{
    private readonly MaximumSpan _maximumSpanRule;

    private readonly MinimumSpan _minimumSpan;

    private readonly ScreenerAdapter _adapter;

    private readonly BaseScreenerInteraction _baseScreenerInteraction;

    public BaseScreenerInteraction BaseScreenerInteraction
    {
        get => _baseScreenerInteraction;
        // Setting both fields keeps the base class and screener-specific callers on one
        // interaction instance.
        private init
        {
            _baseScreenerInteraction = value;
            BaseCommonInteraction = value;
        }
    }

    public ScreenerMapWpfPlot(HotkeysGroup hotkeysGroup, ScreenerAdapter adapter)
    {
        _adapter = adapter;

        BaseScreenerInteraction = new ScreenerMapInteraction(this, adapter, hotkeysGroup);
        // Both rules receive the same X and Y spans, so together they pin the X span at 100 and
        // the Y span at 70 until SetYSpanRule replaces it with a height-derived value.
        _maximumSpanRule = new MaximumSpan(Plot.Axes.Bottom, Plot.Axes.Left, 100, 70);
        _minimumSpan = new MinimumSpan(Plot.Axes.Bottom, Plot.Axes.Left, 100, 70);

        Plot.Axes.Rules.Clear();
        Plot.Axes.Rules.Add(_maximumSpanRule);
        Plot.Axes.Rules.Add(_minimumSpan);
        Plot.Benchmark.IsVisible = false;

        UserInputProcessor.UserActionResponses.Clear();

        ApplyThemeColors();
        UpdateAxisTickGeneratorProperty();
    }

    protected override void SetYSpanRule(double height)
    {
        // FontSizeMult shrinks the span for larger fonts: FontSize 24 halves it, so each Y unit
        // gets twice the pixels.
        var yAxisLimitPixelSpace = height / PlotUtilities.SpanMultiplier * _adapter.FontSizeMult;

        _maximumSpanRule.YSpan = yAxisLimitPixelSpace;
        _minimumSpan.YSpan = yAxisLimitPixelSpace;
    }

    private void UpdateAxisTickGeneratorProperty()
    {
        Plot.Axes.Bottom.TickGenerator = new EmptyTickGenerator();
        Plot.Axes.Left.TickGenerator = new CustomAdjustedTickGenerator(10);
    }

    public void ApplyFontChanges()
    {
        if (SavedHeight.HasValue)
        {
            SetYSpanRule(SavedHeight.Value);
        }

        Refresh();
    }

    public override void ApplyThemeColors()
    {
        IToolsTheme theme = _adapter.Theme;

        var figureColor = PlotUtilities.ConvertToPlotColor(theme.HexDictionary[ThemeColorType.ScreenerBackground]);
        var gridColor = PlotUtilities.ConvertToPlotColor(theme.HexDictionary[ThemeColorType.ScreenerGrid]);

        Plot.FigureBackground.Color = figureColor;
        Plot.Axes.DefaultGrid.LineColor = gridColor;

        Refresh();
    }

    public void UpdateAddedAction()
    {
        Refresh();
    }
}
