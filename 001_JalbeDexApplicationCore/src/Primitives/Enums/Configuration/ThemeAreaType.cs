/*
 * Five themed areas, implicitly numbered 0 to 4 in order.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Configuration;

public enum ThemeAreaType
{
    OrderBook,
    Chart,
    Screener,
    Spreadsheet,
    ApplicationDynamic
}
