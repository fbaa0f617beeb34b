/*
 * Combines the order book, chart, screener, spreadsheet and dynamic application theme contracts,
 * each with its own change event. It adds a hex color map keyed by ThemeColorType, the settable
 * configuration model, a global ThemeChanged event, and calls to raise notices for everything or
 * for one area.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Themes;
using System;
using System.Collections.Generic;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Themes;

public interface IToolsTheme : IThemeOrderBook,
                               IThemeChart,
                               IThemeScreener,
                               ISpreadsheetTheme,
                               IThemeApplicationDynamic
{
    Dictionary<ThemeColorType, string> HexDictionary { get; }
    ToolsThemeConfigurationModel ToolsThemeConfigurationModel { get; set; }
    event Action ThemeChanged;
    void NotifyThemeChanges();
    void NotifyThemeAreaChanges(ThemeAreaType themeAreaType);
}
