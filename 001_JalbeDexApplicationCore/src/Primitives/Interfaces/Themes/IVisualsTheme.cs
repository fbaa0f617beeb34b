/*
 * Five small theme-area contracts, each exposing a single change event. The order book contract
 * also carries its text, grid and background colors as settable hex strings.
 */
using System;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Themes;

public interface ISpreadsheetTheme
{
    event Action SpreadsheetThemeChanged;
}

public interface IThemeApplicationDynamic
{
    event Action ApplicationDynamicThemeChanged;
}

public interface IThemeChart
{
    event Action ChartThemeChanged;
}

public interface IThemeOrderBook
{
    event Action OrderBookThemeChanged;
    string OrderBookTextHex { get; set; }
    string OrderBookGridHex { get; set; }
    string OrderBookBackgroundHex { get; set; }
}

public interface IThemeScreener
{
    event Action ScreenerThemeChanged;
}
