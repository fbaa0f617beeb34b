/*
 * Keeps one hex color string per ThemeColorType in HexDictionary. The constructor seeds it with
 * defaults, then overlays any matching entries from a ToolsThemeConfigurationModel. Replacing the
 * model through its property re-applies the overlay and raises all six change events. EditColor
 * changes one color, mirrors it into the model when there is one, and raises only that area's
 * event. The typed hex properties read and write the same dictionary without touching the model or
 * raising events.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Themes;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Themes;

namespace JalbeDex.ApplicationCore.Configurations.Themes;

/// <summary>
/// Represent the theme configuration of the tool.
/// </summary>
public class ToolsTheme : IToolsTheme, IThemeOrderBook, IThemeChart, IThemeScreener, ISpreadsheetTheme, IThemeApplicationDynamic
{
    #region Properties

    private ToolsThemeConfigurationModel? toolsThemeConfigurationModel;

    public Dictionary<ThemeColorType, string> HexDictionary { get; } = [];

    #endregion

    #region Methods

    private void UpdateDictionaryFromConfiguration()
    {
        if (ToolsThemeConfigurationModel is null)
        {
            return;
        }

        // Only keys already in the dictionary are overwritten. Colors the model lacks keep their
        // current values rather than reverting to defaults, and a null model leaves the dictionary
        // unchanged.
        foreach (var pair in ToolsThemeConfigurationModel.HexDictionary.Where(DictionaryContainsKey))
        {
            HexDictionary[pair.Key] = pair.Value;
        }
    }

    /// <summary>
    /// The constructor adds every defined enum value, so this filter only rejects keys that are not
    /// defined ThemeColorType values.
    /// </summary>
    private bool DictionaryContainsKey(KeyValuePair<ThemeColorType, string> pair)
    {
        return HexDictionary.ContainsKey(pair.Key);
    }

    #endregion

    #region HexMethods

    /// <summary>
    /// The dictionary and model are updated before the area event fires, so handlers read the new
    /// color; ThemeChanged itself is not raised here.
    /// </summary>
    public void EditColor(ThemeColorType type, ThemeAreaType themeAreaType, string hexCode)
    {
        HexDictionary[type]                             = hexCode;
        ToolsThemeConfigurationModel?.EditColor(type, hexCode);
        NotifyThemeAreaChanges(themeAreaType);
    }

    #endregion


    #region Methods

    public event Action? ThemeChanged;

    public void NotifyThemeChanges()
    {
        // The general event is raised first, then every area event, so subscribers to a single
        // area also refresh on a whole-theme change.
        ThemeChanged?.Invoke();
        OrderBookThemeChanged?.Invoke();
        ChartThemeChanged?.Invoke();
        ScreenerThemeChanged?.Invoke();
        SpreadsheetThemeChanged?.Invoke();
        ApplicationDynamicThemeChanged?.Invoke();
    }

    public void NotifyThemeAreaChanges(ThemeAreaType themeAreaType)
    {
        // An area value without a case below raises nothing.
        switch (themeAreaType)
        {
            case ThemeAreaType.OrderBook:
                OrderBookThemeChanged?.Invoke();
                break;
            case ThemeAreaType.Chart:
                ChartThemeChanged?.Invoke();
                break;
            case ThemeAreaType.Screener:
                ScreenerThemeChanged?.Invoke();
                break;
            case ThemeAreaType.Spreadsheet:
                SpreadsheetThemeChanged?.Invoke();
                break;
            case ThemeAreaType.ApplicationDynamic:
                ApplicationDynamicThemeChanged?.Invoke();
                break;
        }
    }
    #endregion

    #region Properties

    public ToolsThemeConfigurationModel? ToolsThemeConfigurationModel
    {
        get => toolsThemeConfigurationModel;
        set
        {
            // Assigning null still raises every event but keeps the previous colors, because the
            // overlay returns early on a null model.
            toolsThemeConfigurationModel = value;
            UpdateDictionaryFromConfiguration();
            NotifyThemeChanges();
        }
    }
    #endregion

    #region OrderBook

    public event Action? OrderBookThemeChanged;

    public string OrderBookTextHex
    {
        // The indexer cannot miss a defined color because the constructor seeds every one. The
        // setter neither updates the model nor raises an event.
        get => HexDictionary[ThemeColorType.OrderBookText];
        set => HexDictionary[ThemeColorType.OrderBookText] = value;
    }

    public string OrderBookGridHex
    {
        get => HexDictionary[ThemeColorType.OrderBookGrid];
        set => HexDictionary[ThemeColorType.OrderBookGrid] = value;
    }

    #endregion

    #region OrderBook

    public string OrderBookBackgroundHex
    {
        get => HexDictionary[ThemeColorType.OrderBookBackground];
        set => HexDictionary[ThemeColorType.OrderBookBackground] = value;
    }

    /// <summary>
    /// Constructor to initialize the ToolsTheme with a theme configuration model.
    /// </summary>
    /// <param name="toolsThemeConfigurationModel">The configuration model for the tool theme.</param>
    public ToolsTheme(ToolsThemeConfigurationModel toolsThemeConfigurationModel)
    {
        foreach (var colorType in Enum.GetValues<ThemeColorType>())
        {
            HexDictionary.Add(colorType, ThemeDefaults.DefaultHex());
        }

        // These badge colors replace the generic default, and they are set before the overlay, so
        // a model entry for the same key still wins.
        HexDictionary[ThemeColorType.OrderBookSlTpPnlBadgeProfitBackground] = ThemeDefaults.ProfitBadgeBackgroundHex();
        HexDictionary[ThemeColorType.OrderBookSlTpPnlBadgeProfitText]       = ThemeDefaults.DefaultHex();
        HexDictionary[ThemeColorType.OrderBookSlTpPnlBadgeLossBackground]   = ThemeDefaults.LossBadgeBackgroundHex();
        HexDictionary[ThemeColorType.OrderBookSlTpPnlBadgeLossText]         = ThemeDefaults.DefaultHex();

        // This writes the field, not the property, so construction applies the overlay without
        // raising any change events.
        this.toolsThemeConfigurationModel = toolsThemeConfigurationModel;
        UpdateDictionaryFromConfiguration();
    }
    #endregion

    #region Chart

    public event Action? ChartThemeChanged;

    #endregion

    #region Screener

    public event Action? ScreenerThemeChanged;

    #endregion

    #region Spreadsheet

    public event Action? SpreadsheetThemeChanged;

    #endregion

    #region ApplicationDynamic

    public event Action? ApplicationDynamicThemeChanged;

    #endregion
}
