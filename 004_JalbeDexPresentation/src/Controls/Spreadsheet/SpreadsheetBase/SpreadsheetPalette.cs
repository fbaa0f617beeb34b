/*
 * Builds the SkiaSharp paints used to draw spreadsheets, taking colours from the tools theme and
 * text size from the watchlist configuration. Paint objects are created once and reconfigured in
 * place, so code holding them sees later changes. The constructor subscribes to font-family,
 * font-size and theme events and applies the theme once. Each refresh reapplies the four text
 * paints and clears the shared watchlist text-blob cache when the typeface changes or the size
 * differs from the last one applied.
 */
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Themes;
using JalbeDex.Presentation.Controls.CommonWpfPlot;
using JalbeDex.Presentation.Controls.CommonWpfPlot.Utilities;
using JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetPlot;
using SkiaSharp;

namespace JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetBase;

public class SpreadsheetPalette : BaseCommonPalette
{
    private static SpreadsheetPalette? _instance;

    /// <summary>
    /// Only the first call's arguments are used; later calls return that instance and ignore
    /// theirs.
    /// </summary>
    public static SpreadsheetPalette Instance(IToolsTheme theme, AppConfiguration appConfiguration)
    {
        return _instance ??= new SpreadsheetPalette(theme, appConfiguration);
    }

    private readonly ApplicationCore.Configurations.Watchlist.WatchlistGenericConfiguration _watchlistGenericConfiguration;
    /// <summary>
    /// Last size applied. Starting at 12 means a configured size of, say, 14 clears the blob cache
    /// on the first apply.
    /// </summary>
    private int _watchlistTextFontSize = 12;

    public SpreadsheetPalette(IToolsTheme theme, AppConfiguration appConfiguration) : base(theme, appConfiguration)
    {
        _watchlistGenericConfiguration = appConfiguration.WatchlistGenericConfiguration;
        FontFamilyConfiguration.WatchlistFontFamilyChanged += ApplyWatchlistTypeFaces;
        _watchlistGenericConfiguration.FontSizeChanged += ApplyWatchlistFontSizeChanged;
        ToolsTheme.SpreadsheetThemeChanged += ApplyToolsTheme;
        // The paint properties' initializers run before any constructor body, so every paint
        // already exists when the theme is first applied here.
        ApplyToolsTheme(ToolsTheme);
    }

    private void ApplyWatchlistTypeFaces()
    {
        TypefaceManager.CreateTypeFaces(FontFamilyConfiguration.WatchlistFontFamilyConfigurationModel);
        // The reset is forced because the typeface can change while the size stays the same, which
        // the size comparison alone would miss.
        ApplyWatchlistTypeFaces(forceCacheReset: true);
    }
    
    private void ApplyWatchlistFontSizeChanged()
    {
        ApplyWatchlistTypeFaces(forceCacheReset: false);
    }
    
    private void ApplyToolsTheme()
    {
        ApplyToolsTheme(ToolsTheme);
    }
    
    /// <summary>
    /// The generic, increased and decreased paints share the generic typeface; the display paint
    /// uses the display typeface with the plain text colour.
    /// </summary>
    private void ApplyWatchlistTypeFaces(bool forceCacheReset = false)
    {
        var fontSize = _watchlistGenericConfiguration.FontSize;
        if (forceCacheReset || _watchlistTextFontSize != fontSize)
        {
            RendererUtilities.ClearWatchlistTextBlobCache();
        }

        _watchlistTextFontSize = fontSize;

        ApplyTextPaint(TextPaintGeneric, ToolsTheme.HexDictionary[ThemeColorType.SpreadsheetText].ConvertToPlotColor(), 
            TypefaceManager.GenericTypeFace, _watchlistTextFontSize);
        
        ApplyTextPaint(TextPaintIncreased, ToolsTheme.HexDictionary[ThemeColorType.SpreadsheetValueIncreasedText].ConvertToPlotColor(), 
            TypefaceManager.GenericTypeFace, _watchlistTextFontSize);
        
        ApplyTextPaint(TextPaintDecreased, ToolsTheme.HexDictionary[ThemeColorType.SpreadsheetValueDecreasedText].ConvertToPlotColor(), 
            TypefaceManager.GenericTypeFace, _watchlistTextFontSize);
        
        ApplyTextPaint(TextPaintDisplay, ToolsTheme.HexDictionary[ThemeColorType.SpreadsheetText].ConvertToPlotColor(), 
            TypefaceManager.DisplayTypeFace, _watchlistTextFontSize);
    }

    private void ApplyToolsTheme(IToolsTheme theme)
    {
        ApplyWatchlistTypeFaces(forceCacheReset: false);

        // Separator and background are made fully opaque; the hover group flag reuses the text
        // colour at 0.58 alpha.
        ApplyFillPaint(SeparatorFill, theme.HexDictionary[ThemeColorType.SpreadsheetSeparator].ConvertToPlotColor(1));
        ApplyFillPaint(BackgroundFill, theme.HexDictionary[ThemeColorType.SpreadsheetBackground].ConvertToPlotColor(1));
        ApplyFillPaint(HighlightedFill, theme.HexDictionary[ThemeColorType.SpreadsheetHighlighted].ConvertToPlotColor());
        ApplyFillPaint(FilteredFill, theme.HexDictionary[ThemeColorType.SpreadsheetFiltered].ConvertToPlotColor());
        ApplyFillPaint(WatchlistHoverGroupFlagFill, theme.HexDictionary[ThemeColorType.SpreadsheetText].ConvertToPlotColor(alpha: 0.58));
    }
    
    /// <summary>
    /// Any type other than the two value-change types yields the generic paint; TextPaintDisplay is
    /// never returned here.
    /// </summary>
    public SKPaint GetTextPaint(ThemeColorType type) => type switch
    {
        ThemeColorType.SpreadsheetValueIncreasedText => TextPaintIncreased,
        ThemeColorType.SpreadsheetValueDecreasedText => TextPaintDecreased,
        _ => TextPaintGeneric
    };

    public SKPaint SeparatorFill { get; } = new();

    public SKPaint WatchlistHoverGroupFlagFill { get; } = new();

    public SKPaint BackgroundFill { get; } = new();

    public SKPaint HighlightedFill { get; } = new();

    public SKPaint FilteredFill { get; } = new();


    //Text Fills
    public SKPaint TextPaintGeneric { get; } = new();

    public SKPaint TextPaintIncreased { get; } = new();

    public SKPaint TextPaintDecreased { get; } = new();

    public SKPaint TextPaintDisplay { get; } = new();
}
