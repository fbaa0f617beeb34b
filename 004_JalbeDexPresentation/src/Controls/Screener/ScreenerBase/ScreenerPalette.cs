/*
 * Builds and keeps Skia paint objects for drawing the screener: fills for the background,
 * separators, bid, ask and highlighted densities, plus four text paints. Colours come from the
 * theme's hex dictionary and typefaces come from TypefaceManager. The constructor subscribes to
 * theme, font size and font family events, and each event reapplies paints to the same readonly
 * objects. A font family change rebuilds typefaces and always clears the screener text blob cache.
 * A font size change clears it only when the size differs from the last one applied.
 */
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Configurations.Screener;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Themes;
using JalbeDex.Presentation.Controls.CommonWpfPlot;
using JalbeDex.Presentation.Controls.CommonWpfPlot.Utilities;
using SkiaSharp;
using Color = ScottPlot.Color;

namespace JalbeDex.Presentation.Controls.Screener.ScreenerBase;

public class ScreenerPalette : BaseCommonPalette
{
    private static ScreenerPalette? _instance;

    /// <summary>
    /// Lazily creates one shared palette; the arguments of the first call decide it, and later
    /// calls get that instance whatever they pass.
    /// </summary>
    public static ScreenerPalette Instance(IToolsTheme theme, AppConfiguration appConfiguration)
    {
        return _instance ??= new ScreenerPalette(theme, appConfiguration);
    }

    private readonly ScreenerGenericConfiguration _screenerGenericConfiguration;

    // cached previous valued for change evaluations
    private int _previousFontSize = 12;
    /// <summary>
    /// These paint fields are readonly, so each palette keeps the same objects for its lifetime;
    /// restyling goes through ApplyFillPaint and ApplyTextPaint on them rather than replacing them.
    /// </summary>
    private readonly SKPaint _separatorFill = new();
    private readonly SKPaint _backgroundFill = new();
    private readonly SKPaint _bidDensityFill = new();
    private readonly SKPaint _askDensityFill = new();
    private readonly SKPaint _highlightedDensityFill = new();
    private readonly SKPaint _textPaintGeneric = new();
    private readonly SKPaint _textPaintDisplay = new();
    private readonly SKPaint _bidDensityTextPaint = new();
    private readonly SKPaint _askDensityTextPaint = new();

    public ScreenerPalette(IToolsTheme toolsTheme, AppConfiguration appConfiguration) : base(toolsTheme, appConfiguration)
    {
        _screenerGenericConfiguration = appConfiguration.ScreenerGenericConfiguration;

        ToolsTheme.ScreenerThemeChanged += OnThemeChanged;
        _screenerGenericConfiguration.FontSizeChanged += OnFontSizeChanged;
        FontFamilyConfiguration.ScreenerFontFamilyChanged += OnTypeFaceChanged;

        // Typefaces must exist before the text paints read GenericTypeFace and DisplayTypeFace, so
        // they are created before the first full apply.
        TypefaceManager.CreateTypeFaces(FontFamilyConfiguration.ScreenerFontFamilyConfigurationModel);
        OnTypeFaceChanged(ToolsTheme);
    }

    private void OnTypeFaceChanged()
    {
        TypefaceManager.CreateTypeFaces(FontFamilyConfiguration.ScreenerFontFamilyConfigurationModel);
        OnTypeFaceChanged(true);
    }

    /// <summary>
    /// Font size affects only text paints, so fills are left alone; false means the cache is
    /// cleared only if the size actually changed.
    /// </summary>
    private void OnFontSizeChanged()
    {
        OnTypeFaceChanged(false);
    }

    private void OnThemeChanged()
    {
        OnTypeFaceChanged(ToolsTheme);
    }

    /// <summary>
    /// The cache is cleared when forced or when the size differs from the last applied one. For
    /// example, with 12 stored and a new size of 14, the cache is cleared and all four text paints
    /// become size 14; a theme change at 14 then recolours them without clearing.
    /// </summary>
    private void OnTypeFaceChanged(bool forceRebuild = false)
    {
        // get font size
        var fontSize = _screenerGenericConfiguration.FontSize;

        if (forceRebuild == true || _previousFontSize != fontSize)
        {
            RendererUtilities.ClearScreenerTextBlobCache();
        }

        _previousFontSize = fontSize;

        ApplyTextPaint(TextPaintGeneric, color: PlotUtilities.ConvertToPlotColor(ToolsTheme.HexDictionary[
            ThemeColorType.ScreenerText]), typeFace: TypefaceManager.GenericTypeFace, size: _previousFontSize);

        ApplyTextPaint(TextPaintDisplay, color: PlotUtilities.ConvertToPlotColor(ToolsTheme.HexDictionary[
            ThemeColorType.ScreenerText]), typeFace: TypefaceManager.DisplayTypeFace, size: _previousFontSize);

        ApplyTextPaint(BidDensityTextPaint, color:
            PlotUtilities.ConvertToPlotColor(ToolsTheme.HexDictionary[ThemeColorType.ScreenerBidDensityText])
            , typeFace: TypefaceManager.GenericTypeFace, size: _previousFontSize);

        ApplyTextPaint(AskDensityTextPaint, color:
            PlotUtilities.ConvertToPlotColor(ToolsTheme.HexDictionary[ThemeColorType.ScreenerAskDensityText])
            , typeFace: TypefaceManager.GenericTypeFace, size: _previousFontSize);
    }

    /// <summary>
    /// A theme change restyles text first, without forcing a cache clear, then recolours the five
    /// fills.
    /// </summary>
    private void OnTypeFaceChanged(IToolsTheme toolsTheme)
    {
        OnTypeFaceChanged(false);

        // fills - separator color
        ApplyFillPaint(SeparatorFill, PlotUtilities.ConvertToPlotColor(toolsTheme.HexDictionary[
            ThemeColorType.ScreenerSeparator], 1.0));

        // fills - plot background
        ApplyFillPaint(BackgroundFill, PlotUtilities.ConvertToPlotColor(toolsTheme.HexDictionary[
            ThemeColorType.ScreenerBackground], 1.0));

        // These three fills pass no opacity, unlike the separator and background, which set it to
        // 1.0 explicitly.
        ApplyFillPaint(HighlightedDensityFill, PlotUtilities.ConvertToPlotColor(toolsTheme.HexDictionary[
            ThemeColorType.ScreenerHighlightedDensity]));

        ApplyFillPaint(BidDensityFill, PlotUtilities.ConvertToPlotColor(toolsTheme.HexDictionary[
            ThemeColorType.ScreenerBidDensity]));

        ApplyFillPaint(AskDensityFill, PlotUtilities.ConvertToPlotColor(toolsTheme.HexDictionary[
            ThemeColorType.ScreenerAskDensity]));
    }

    public SKPaint SeparatorFill
    {
        get { return _separatorFill; }
    }
    
    public SKPaint BackgroundFill
    {
        get { return _backgroundFill; }
    }
    
    public SKPaint BidDensityFill
    {
        get { return _bidDensityFill; }
    }
    
    public SKPaint AskDensityFill
    {
        get { return _askDensityFill; }
    }
    
    public SKPaint HighlightedDensityFill
    {
        get { return _highlightedDensityFill; }
    }
    
    public SKPaint TextPaintGeneric
    {
        get { return _textPaintGeneric; }
    }
    
    public SKPaint TextPaintDisplay
    {
        get { return _textPaintDisplay; }
    }
    
    public SKPaint BidDensityTextPaint
    {
        get { return _bidDensityTextPaint; }
    }
    
    public SKPaint AskDensityTextPaint
    {
        get { return _askDensityTextPaint; }
    }
}
