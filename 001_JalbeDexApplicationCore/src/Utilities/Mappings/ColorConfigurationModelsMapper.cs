/*
 * Builds grouped lists of color settings for the order book, the chart and its indicators, the
 * screener, the spreadsheet, the main application and the order book trade panels. Each method
 * takes a ToolsTheme and returns a new list. Every entry in that list pairs a color value with an
 * area value and a TranslationKey, and carries the same theme object. The methods keep no state,
 * so callers may invoke them in any order and as often as they like. Many color values sit in more
 * than one list, so one color can be reached from several groups, and the lists are independent of
 * each other.
 */
using System.Collections.Generic;
using JalbeDex.ApplicationCore.Configurations.Themes;
using JalbeDex.ApplicationCore.Localization.Enums;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Themes;
using static JalbeDex.ApplicationCore.Primitives.Enums.Configuration.ThemeAreaType;
using static JalbeDex.ApplicationCore.Primitives.Enums.Configuration.ThemeColorType;


namespace JalbeDex.ApplicationCore.Utilities.Mappings;

/// <summary>
/// Holds no fields; every member is a static factory that depends only on its argument. Members of
/// ThemeAreaType and ThemeColorType are used unqualified through the static usings above, so any
/// new enum member must not share a name with a member of the other enum, or every unqualified use
/// of that name becomes an ambiguous-reference compile error.
/// </summary>
public static class ColorConfigurationModelsMapper
{
    #region Order book

    /// <summary>
    /// Returns three order book entries (grid, background, highlighted row), all tagged with the
    /// OrderBook area.
    /// </summary>
    public static List<ColorConfigurationModel> OrderBookCommonColorConfigurationModels(ToolsTheme toolsTheme)
    {
        // The target-typed new(...) calls each create an entry from four positional arguments:
        // color value, area value, translation key and theme. The order written here is the order
        // of the returned list.
        return new List<ColorConfigurationModel>
        {
            new(OrderBookGrid, OrderBook, TranslationKey.Grid, toolsTheme),
            new(OrderBookBackground, OrderBook, TranslationKey.Background, toolsTheme),
            new(OrderBookHighlightedRow, OrderBook, TranslationKey.HighlightedRow, toolsTheme)
        };
    }

    /// <summary>
    /// Returns nine OrderBook-area entries covering bid and ask colors, best bid and ask, and the
    /// price and volume text styles, including the large, extra-large and bold round-number text
    /// variants.
    /// </summary>
    public static List<ColorConfigurationModel> OrderBookOrderBookColorConfigurationModels(ToolsTheme toolsTheme)
    {
        // Bid and ask appear before their best-price variants, and the text colors follow at the
        // end. A caller that lists these entries in sequence sees that order.
        return new List<ColorConfigurationModel>
        {
            new(OrderBookBid, OrderBook, TranslationKey.Bid, toolsTheme),
            new(OrderBookAsk, OrderBook, TranslationKey.Ask, toolsTheme),
            new(OrderBookBestBid, OrderBook, TranslationKey.BestBid, toolsTheme),
            new(OrderBookBestAsk, OrderBook, TranslationKey.BestAsk, toolsTheme),
            new(OrderBookPriceText, OrderBook, TranslationKey.OrderBookPriceText, toolsTheme),
            new(OrderBookVolumeText, OrderBook, TranslationKey.OrderBookVolumeText, toolsTheme),
            new(OrderBookLargeVolumeText, OrderBook, TranslationKey.OrderBookLargeVolumeText, toolsTheme),
            new(OrderBookExtraLargeVolumeText, OrderBook, TranslationKey.OrderBookExtraLargeVolumeText, toolsTheme),
            new(OrderBookBoldRoundNumbersText, OrderBook, TranslationKey.OrderBookBoldRoundNumbersText, toolsTheme)
        };
    }

    /// <summary>
    /// Returns six OrderBook-area volume entries. Bid and best bid come before ask and best ask,
    /// followed by the large and extra-large volume colors.
    /// </summary>
    public static List<ColorConfigurationModel> OrderBookVolumeColorConfigurationModels(ToolsTheme toolsTheme)
    {
        // The large and extra-large volume colors here are separate color values from the matching
        // text colors in OrderBookOrderBookColorConfigurationModels, so changing one does not
        // change the other.
        return new List<ColorConfigurationModel>
        {
            new(OrderBookBidVolume, OrderBook, TranslationKey.BidVolume, toolsTheme),
            new(OrderBookBestBidVolume, OrderBook, TranslationKey.BestBidVolume, toolsTheme),
            new(OrderBookAskVolume, OrderBook, TranslationKey.AskVolume, toolsTheme),
            new(OrderBookBestAskVolume, OrderBook, TranslationKey.BestAskVolume, toolsTheme),
            new(OrderBookLargeVolume, OrderBook, TranslationKey.OrderBookLargeVolume, toolsTheme),
            new(OrderBookExtraLargeVolume, OrderBook, TranslationKey.OrderBookExtraLargeVolume, toolsTheme)
        };
    }

    /// <summary>
    /// Returns eleven OrderBook-area entries for order markers, reduce-only and not-executed
    /// orders, long and short position marks, position profit and loss, and the buy and sell text
    /// of combined orders.
    /// </summary>
    public static List<ColorConfigurationModel> OrderBookOrdersColorConfigurationModels(ToolsTheme toolsTheme)
    {
        // Several translation keys here are short generic names such as OrderBid or PositionLong,
        // while the color values carry the OrderBook prefix. The label shown for an entry comes
        // from the key, not from the color name.
        return new List<ColorConfigurationModel>
        {
            new(OrderBookOrderShadow, OrderBook, TranslationKey.OrderShadow, toolsTheme),
            new(OrderBookOrderBid, OrderBook, TranslationKey.OrderBid, toolsTheme),
            new(OrderBookOrderAsk, OrderBook, TranslationKey.OrderAsk, toolsTheme),
            new(OrderBookOrderNotExecuted, OrderBook, TranslationKey.OrderNotExecuted, toolsTheme),
            new(OrderBookOrderReduceOnly, OrderBook, TranslationKey.OrderReduceOnly, toolsTheme),
            new(OrderBookPositionLong, OrderBook, TranslationKey.PositionLong, toolsTheme),
            new(OrderBookPositionShort, OrderBook, TranslationKey.PositionShort, toolsTheme),
            new(OrderBookPositionProfit, OrderBook, TranslationKey.PositionProfit, toolsTheme),
            new(OrderBookPositionLoss, OrderBook, TranslationKey.PositionLoss, toolsTheme),
            new(OrderBookCombinedOrdersBuyText, OrderBook, TranslationKey.OrderBookCombinedOrdersBuyText,
                toolsTheme),
            new(OrderBookCombinedOrdersSellText, OrderBook, TranslationKey.OrderBookCombinedOrdersSellText, toolsTheme)
        };
    }

    /// <summary>
    /// Returns eight OrderBook-area entries for ticks: the tick line, three outline colors (plain,
    /// bid, ask), the bid and ask fills, and the bid and ask text.
    /// </summary>
    public static List<ColorConfigurationModel> OrderBookTicksColorConfigurationModels(ToolsTheme toolsTheme)
    {
        // The outline entries come before the fills, and the text entries come last.
        return new List<ColorConfigurationModel>
        {
            new(OrderBookTickLine, OrderBook, TranslationKey.TickLine, toolsTheme),
            new(OrderBookTickOutline, OrderBook, TranslationKey.TickOutline, toolsTheme),
            new(OrderBookTickOutlineBid, OrderBook, TranslationKey.TickOutlineBid, toolsTheme),
            new(OrderBookTickOutlineAsk, OrderBook, TranslationKey.TickOutlineAsk, toolsTheme),
            new(OrderBookTickBid, OrderBook, TranslationKey.TickBid, toolsTheme),
            new(OrderBookTickAsk, OrderBook, TranslationKey.TickAsk, toolsTheme),
            new(OrderBookTickBidText, OrderBook, TranslationKey.OrderBookTickBidText, toolsTheme),
            new(OrderBookTickAskText, OrderBook, TranslationKey.OrderBookTickAskText, toolsTheme)
        };
    }

    /// <summary>
    /// Returns thirteen OrderBook-area entries for clusters. The first three cover the bid and ask
    /// cluster fills and the border. Then come four info-panel backgrounds and four info-panel
    /// texts, each set ordered total, bid, ask, date. The bid and ask row texts close the list.
    /// </summary>
    public static List<ColorConfigurationModel> OrderBookClustersColorConfigurationModels(ToolsTheme toolsTheme)
    {
        // Each info background is followed later by the text color in the same total, bid, ask,
        // date order, so the two groups line up entry for entry.
        return new List<ColorConfigurationModel>
        {
            new(OrderBookBidCluster, OrderBook, TranslationKey.BidCluster, toolsTheme),
            new(OrderBookAskCluster, OrderBook, TranslationKey.AskCluster, toolsTheme),
            new(OrderBookClusterBorder, OrderBook, TranslationKey.ClusterBorder, toolsTheme),
            new(OrderBookClusterInfoTotalBackground, OrderBook, TranslationKey.OrderBookClusterInfoTotalBackground, toolsTheme),
            new(OrderBookClusterInfoBidBackground, OrderBook, TranslationKey.OrderBookClusterInfoBidBackground, toolsTheme),
            new(OrderBookClusterInfoAskBackground, OrderBook, TranslationKey.OrderBookClusterInfoAskBackground, toolsTheme),
            new(OrderBookClusterInfoDateBackground, OrderBook, TranslationKey.OrderBookClusterInfoDateBackground, toolsTheme),
            new(OrderBookClusterInfoTotalText, OrderBook, TranslationKey.OrderBookClusterInfoTotalText, toolsTheme),
            new(OrderBookClusterInfoBidText, OrderBook, TranslationKey.OrderBookClusterInfoBidText, toolsTheme),
            new(OrderBookClusterInfoAskText, OrderBook, TranslationKey.OrderBookClusterInfoAskText, toolsTheme),
            new(OrderBookClusterInfoDateText, OrderBook, TranslationKey.OrderBookClusterInfoDateText, toolsTheme),
            new(OrderBookClusterBidRowText, OrderBook, TranslationKey.OrderBookClusterBidRowText, toolsTheme),
            new(OrderBookClusterAskRowText, OrderBook, TranslationKey.OrderBookClusterAskRowText, toolsTheme)
        };
    }

    /// <summary>
    /// Returns nine OrderBook-area level entries: plain, signal and density levels each with a
    /// triggered variant, then the auto level and the funding level line and text.
    /// </summary>
    public static List<ColorConfigurationModel> OrderBookLevelsColorConfigurationModels(ToolsTheme toolsTheme)
    {
        // OrderBookAutoLevel uses TranslationKey.AutoLevelLine, the same key that
        // ChartAutoLevelLine uses in the chart lists. Both entries therefore share one label while
        // pointing at different color values.
        return new List<ColorConfigurationModel>
        {
            new(OrderBookLevel, OrderBook, TranslationKey.OrderBookLevel, toolsTheme),
            new(OrderBookTriggeredLevel, OrderBook, TranslationKey.OrderBookTriggeredLevel, toolsTheme),
            new(OrderBookSignalLevel, OrderBook, TranslationKey.OrderBookSignalLevel, toolsTheme),
            new(OrderBookSignalTriggeredLevel, OrderBook, TranslationKey.OrderBookSignalTriggeredLevel, toolsTheme),
            new(OrderBookDensityLevel, OrderBook, TranslationKey.OrderBookDensityLevel, toolsTheme),
            new(OrderBookDensityTriggeredLevel, OrderBook, TranslationKey.OrderBookDensityTriggeredLevel, toolsTheme),
            new(OrderBookAutoLevel, OrderBook, TranslationKey.AutoLevelLine, toolsTheme),
            new(OrderBookFundingLevel, OrderBook, TranslationKey.OrderBookFundingLevelColor, toolsTheme),
            new(OrderBookFundingLevelText, OrderBook, TranslationKey.OrderBookFundingLevelTextColor, toolsTheme)
        };
    }

    /// <summary>
    /// Returns the three OrderBook-area ruler entries: border, background and text.
    /// </summary>
    public static List<ColorConfigurationModel> OrderBookRulerColorConfigurationModels(ToolsTheme toolsTheme)
    {
        // OrderBookRulerText is a different color value from ChartRulerText, even though both
        // relate to a ruler.
        return new List<ColorConfigurationModel>
        {
            new(OrderBookRulerBorder, OrderBook, TranslationKey.RulerBorder, toolsTheme),
            new(OrderBookRulerBackground, OrderBook, TranslationKey.RulerBackground, toolsTheme),
            new(OrderBookRulerText, OrderBook, TranslationKey.OrderBookRulerText, toolsTheme)
        };
    }

    #endregion


    #region Chart

    #region All

    /// <summary>
    /// Returns one combined Chart-area list of 43 entries drawn from the chart's sub-groups. It is
    /// not a union of the other chart lists. Among others, it leaves out the axis texts, the candle
    /// bodies, borders and wicks, the trend line, rays, levels and rectangles, the RSI, stochastic
    /// and open interest colors, the trading panel colors and the status bar. A color added to a
    /// sub-group list shows up here only if it is also added to this list.
    /// </summary>
    public static List<ColorConfigurationModel> ChartColorConfigurationModels(ToolsTheme toolsTheme)
    {
        // Every entry in this list uses the Chart area. Blank lines separate the groups:
        // crosshair, background and grid, lines and signal lines, trend lines, auto level,
        // horizontal volumes, texts, candles and volumes, markers, screener levels, ruler, heatmap
        // lines, positions and filled orders.
        return new List<ColorConfigurationModel>
        {
            new(ChartCrosshairLine, Chart, TranslationKey.ChartCrosshairLine, toolsTheme),
            new(ChartCrosshair, Chart, TranslationKey.ChartCrosshair, toolsTheme),
            new(ChartCrosshairText, Chart, TranslationKey.ChartCrosshairText, toolsTheme),

            new(ChartBackground, Chart, TranslationKey.ChartBackground, toolsTheme),
            new(ChartGrid, Chart, TranslationKey.ChartGrid, toolsTheme),

            new(ChartLine, Chart, TranslationKey.ChartLine, toolsTheme),
            new(ChartLineLabelText, Chart, TranslationKey.ChartLineLabelText, toolsTheme),

            new(ChartSignalLine, Chart, TranslationKey.ChartSignalLine, toolsTheme),
            new(ChartSignalLineLabelText, Chart, TranslationKey.ChartSignalLineLabelText, toolsTheme),

            new(ChartTriggeredSignalLine, Chart, TranslationKey.ChartTriggeredSignalLine, toolsTheme),
            new(ChartTriggeredSignalLabelText, Chart, TranslationKey.ChartTriggeredSignalLabel, toolsTheme),

            new(ChartSignalTrendLine, Chart, TranslationKey.ChartSignalTrendLine, toolsTheme),

            new(ChartTriggeredSignalTrendLine, Chart, TranslationKey.ChartTriggeredSignalTrendLine, toolsTheme),

            new(ChartAutoLevelLine, Chart, TranslationKey.AutoLevelLine, toolsTheme),

            new(ChartHorizontalVolumes, Chart, TranslationKey.ChartHorizontalVolumesText, toolsTheme),

            new(ChartText, Chart, TranslationKey.ChartText, toolsTheme),
            new(ChartFallingLineText, Chart, TranslationKey.ChartFallingLineText, toolsTheme),
            new(ChartRisingLineText, Chart, TranslationKey.ChartRisingLineText, toolsTheme),

            new(ChartCandleLow, Chart, TranslationKey.ChartCandleLow, toolsTheme),
            new(ChartCandleHigh, Chart, TranslationKey.ChartCandleHigh, toolsTheme),
            new(ChartFallingVolume, Chart, TranslationKey.ChartFallingVolume, toolsTheme),
            new(ChartRisingVolume, Chart, TranslationKey.ChartRisingVolume, toolsTheme),

            new(ChartMarkerMain, Chart, TranslationKey.ChartMarkerMain, toolsTheme),
            new(ChartMarkerStroke, Chart, TranslationKey.ChartMarkerStroke, toolsTheme),

            new(ChartScreenerBuyLevel, Chart, TranslationKey.ChartScreenerBuyLevel, toolsTheme),
            new(ChartScreenerSellLevel, Chart, TranslationKey.ChartScreenerSellLevel, toolsTheme),

            new(ChartRulerText, Chart, TranslationKey.ChartRulerText, toolsTheme),
            new(ChartCandlestickBorder, Chart, TranslationKey.ChartCandlestickBorder, toolsTheme),
            new(ChartNatrHighValue, Chart, TranslationKey.ChartScalpBoardHighlight, toolsTheme),

            new(ChartHeatmapLongLine, Chart, TranslationKey.ChartHeatmapLongLine, toolsTheme),
            new(ChartHeatmapShortLine, Chart, TranslationKey.ChartHeatmapShortLine, toolsTheme),

            new(ChartPositionLongZone, Chart, TranslationKey.ChartPositionLongZone, toolsTheme),
            new(ChartPositionShortZone, Chart, TranslationKey.ChartPositionShortZone, toolsTheme),
            new(ChartPositionLongLine, Chart, TranslationKey.ChartPositionLongLine, toolsTheme),
            new(ChartPositionShortLine, Chart, TranslationKey.ChartPositionShortLine, toolsTheme),
            new(ChartPositionLongLabel, Chart, TranslationKey.ChartPositionLongLabel, toolsTheme),
            new(ChartPositionShortLabel, Chart, TranslationKey.ChartPositionShortLabel, toolsTheme),
            new(ChartPositionLongPercent, Chart, TranslationKey.ChartPositionLongPercent, toolsTheme),
            new(ChartPositionShortPercent, Chart, TranslationKey.ChartPositionShortPercent, toolsTheme),
            new(ChartPositionLongVolume, Chart, TranslationKey.ChartPositionLongVolume, toolsTheme),
            new(ChartPositionShortVolume, Chart, TranslationKey.ChartPositionShortVolume, toolsTheme),

            new(ChartFilledBuyOrder, Chart, TranslationKey.ChartFilledBuyOrder, toolsTheme),
            new(ChartFilledSellOrder, Chart, TranslationKey.ChartFilledSellOrder, toolsTheme)
        };
    }

    /// <summary>
    /// Returns seven general Chart-area entries: the three crosshair colors, background, grid, and
    /// the X and Y axis texts.
    /// </summary>
    public static List<ColorConfigurationModel> ChartGeneralColorConfigurationModels(ToolsTheme toolsTheme)
    {
        // The first five entries repeat the first five of ChartColorConfigurationModels with the
        // same keys. The two axis-text entries appear only here.
        return new List<ColorConfigurationModel>
        {
            new(ChartCrosshairLine, Chart, TranslationKey.ChartCrosshairLine, toolsTheme),
            new(ChartCrosshair, Chart, TranslationKey.ChartCrosshair, toolsTheme),
            new(ChartCrosshairText, Chart, TranslationKey.ChartCrosshairText, toolsTheme),

            new(ChartBackground, Chart, TranslationKey.ChartBackground, toolsTheme),
            new(ChartGrid, Chart, TranslationKey.ChartGrid, toolsTheme),
            new(ChartAxisXText, Chart, TranslationKey.ChartAxisXText, toolsTheme),
            new(ChartAxisYText, Chart, TranslationKey.ChartAxisYText, toolsTheme)
        };
    }

    /// <summary>
    /// Returns the two status bar entries, one for label text and one for value text.
    /// </summary>
    public static List<ColorConfigurationModel> ChartStatusBarColorConfigurationModels(ToolsTheme toolsTheme)
    {
        // Neither of these color values appears in ChartColorConfigurationModels, so only this
        // list reaches them.
        return new List<ColorConfigurationModel>
        {
            new(ChartStatusLabelText, Chart, TranslationKey.ChartStatusLabelText, toolsTheme),
            new(ChartStatusValueText, Chart, TranslationKey.ChartStatusValueText, toolsTheme)
        };
    }

    /// <summary>
    /// Returns five ruler entries: the ruler text, then background and line colors for the long and
    /// short directions.
    /// </summary>
    public static List<ColorConfigurationModel> ChartRulerColorConfigurationModels(ToolsTheme toolsTheme)
    {
        // ChartRulerText also appears in ChartColorConfigurationModels with the same key. The long
        // and short background and line colors appear only here.
        return new List<ColorConfigurationModel>
        {
            new(ChartRulerText, Chart, TranslationKey.ChartRulerText, toolsTheme),
            new(ChartRulerBackgroundLong, Chart, TranslationKey.ChartRulerBackgroundLong, toolsTheme),
            new(ChartRulerBackgroundShort, Chart, TranslationKey.ChartRulerBackgroundShort, toolsTheme),
            new(ChartRulerLineLong, Chart, TranslationKey.ChartRulerLineLong, toolsTheme),
            new(ChartRulerLineShort, Chart, TranslationKey.ChartRulerLineShort, toolsTheme)
        };
    }

    /// <summary>
    /// Returns thirteen Chart-area entries for the trading panel: background, border, buy and sell
    /// buttons, leverage and in-spread backgrounds, separator, plain and highlighted text, check
    /// box border and tick, button accent and selected-button background.
    /// </summary>
    public static List<ColorConfigurationModel> ChartTradingPanelColorConfigurationModels(ToolsTheme toolsTheme)
    {
        // Each color value here has a translation key of the same name, so the label for each
        // entry follows its color name directly.
        return new List<ColorConfigurationModel>
        {
            new(ChartTradingPanelBackground, Chart, TranslationKey.ChartTradingPanelBackground, toolsTheme),
            new(ChartTradingPanelBorder, Chart, TranslationKey.ChartTradingPanelBorder, toolsTheme),
            new(ChartTradingPanelBuyButton, Chart, TranslationKey.ChartTradingPanelBuyButton, toolsTheme),
            new(ChartTradingPanelSellButton, Chart, TranslationKey.ChartTradingPanelSellButton, toolsTheme),
            new(ChartTradingPanelLeverageBackground, Chart, TranslationKey.ChartTradingPanelLeverageBackground,
                toolsTheme),
            new(ChartTradingPanelInSpreadBackground, Chart, TranslationKey.ChartTradingPanelInSpreadBackground,
                toolsTheme),
            new(ChartTradingPanelSeparator, Chart, TranslationKey.ChartTradingPanelSeparator, toolsTheme),
            new(ChartTradingPanelText, Chart, TranslationKey.ChartTradingPanelText, toolsTheme),
            new(ChartTradingPanelHighlightedText, Chart, TranslationKey.ChartTradingPanelHighlightedText, toolsTheme),
            new(ChartTradingPanelCheckBoxBorder, Chart, TranslationKey.ChartTradingPanelCheckBoxBorder, toolsTheme),
            new(ChartTradingPanelCheckBoxTick, Chart, TranslationKey.ChartTradingPanelCheckBoxTick, toolsTheme),
            new(ChartTradingPanelButtonAccent, Chart, TranslationKey.ChartTradingPanelButtonAccent, toolsTheme),
            new(ChartTradingPanelButtonSelectedBackground, Chart,
                TranslationKey.ChartTradingPanelButtonSelectedBackground, toolsTheme)
        };
    }

    /// <summary>
    /// Returns twelve Chart-area entries: ten position colors for zone, line, label, percent and
    /// volume, each in a long and a short form, then the filled buy and sell order colors.
    /// </summary>
    public static List<ColorConfigurationModel> ChartTradingColorConfigurationModels(ToolsTheme toolsTheme)
    {
        // These twelve entries match, in the same order and with the same keys, the last twelve
        // entries of ChartColorConfigurationModels. A change to one list is not reflected in the
        // other.
        return new List<ColorConfigurationModel>
        {
            new(ChartPositionLongZone, Chart, TranslationKey.ChartPositionLongZone, toolsTheme),
            new(ChartPositionShortZone, Chart, TranslationKey.ChartPositionShortZone, toolsTheme),
            new(ChartPositionLongLine, Chart, TranslationKey.ChartPositionLongLine, toolsTheme),
            new(ChartPositionShortLine, Chart, TranslationKey.ChartPositionShortLine, toolsTheme),
            new(ChartPositionLongLabel, Chart, TranslationKey.ChartPositionLongLabel, toolsTheme),
            new(ChartPositionShortLabel, Chart, TranslationKey.ChartPositionShortLabel, toolsTheme),
            new(ChartPositionLongPercent, Chart, TranslationKey.ChartPositionLongPercent, toolsTheme),
            new(ChartPositionShortPercent, Chart, TranslationKey.ChartPositionShortPercent, toolsTheme),
            new(ChartPositionLongVolume, Chart, TranslationKey.ChartPositionLongVolume, toolsTheme),
            new(ChartPositionShortVolume, Chart, TranslationKey.ChartPositionShortVolume, toolsTheme),

            new(ChartFilledBuyOrder, Chart, TranslationKey.ChartFilledBuyOrder, toolsTheme),
            new(ChartFilledSellOrder, Chart, TranslationKey.ChartFilledSellOrder, toolsTheme)
        };
    }

    /// <summary>
    /// Returns 21 Chart-area entries for drawn objects: lines and their labels, signal and
    /// triggered signal lines, the two trend-line signal colors, markers, the trend line, the
    /// horizontal ray and level with their label text and background, the rectangle and its fill,
    /// and the horizontal volume profile line and bars.
    /// </summary>
    public static List<ColorConfigurationModel> ChartDrawingsColorConfigurationModels(ToolsTheme toolsTheme)
    {
        // ChartTriggeredSignalLabelText uses TranslationKey.ChartTriggeredSignalLabel, and the
        // volume profile colors use keys that begin with HorizontalVolumeProfile. Lookups of these
        // labels must use those key names, not the color names.
        return new List<ColorConfigurationModel>
        {
            new(ChartLine, Chart, TranslationKey.ChartLine, toolsTheme),
            new(ChartLineLabelText, Chart, TranslationKey.ChartLineLabelText, toolsTheme),

            new(ChartSignalLine, Chart, TranslationKey.ChartSignalLine, toolsTheme),
            new(ChartSignalLineLabelText, Chart, TranslationKey.ChartSignalLineLabelText, toolsTheme),

            new(ChartTriggeredSignalLine, Chart, TranslationKey.ChartTriggeredSignalLine, toolsTheme),
            new(ChartTriggeredSignalLabelText, Chart, TranslationKey.ChartTriggeredSignalLabel, toolsTheme),

            new(ChartSignalTrendLine, Chart, TranslationKey.ChartSignalTrendLine, toolsTheme),
            new(ChartTriggeredSignalTrendLine, Chart, TranslationKey.ChartTriggeredSignalTrendLine, toolsTheme),

            new(ChartMarkerMain, Chart, TranslationKey.ChartMarkerMain, toolsTheme),
            new(ChartMarkerStroke, Chart, TranslationKey.ChartMarkerStroke, toolsTheme),

            new(ChartTrendLine, Chart, TranslationKey.ChartTrendLine, toolsTheme),

            new(ChartHorizontalRay, Chart, TranslationKey.ChartHorizontalRay, toolsTheme),
            new(ChartHorizontalRayLabelText, Chart, TranslationKey.ChartHorizontalRayLabelText, toolsTheme),
            new(ChartHorizontalRayLabelBackground, Chart, TranslationKey.ChartHorizontalRayLabelBackground, toolsTheme),

            new(ChartLevel, Chart, TranslationKey.ChartLevel, toolsTheme),
            new(ChartLevelLabelText, Chart, TranslationKey.ChartLevelLabelText, toolsTheme),
            new(ChartLevelLabelBackground, Chart, TranslationKey.ChartLevelLabelBackground, toolsTheme),

            new(ChartRectangle, Chart, TranslationKey.ChartRectangle, toolsTheme),
            new(ChartRectangleBackground, Chart, TranslationKey.ChartRectangleBackground, toolsTheme),

            new(ChartHorizontalVolumeProfileLine, Chart, TranslationKey.HorizontalVolumeProfileColorLine, toolsTheme),
            new(ChartHorizontalVolumeProfileBars, Chart, TranslationKey.HorizontalVolumeProfileColorBars, toolsTheme)
        };
    }

    #endregion


    #region Candles

    /// <summary>
    /// Returns eight Chart-area candle entries: body, border and wick for falling candles, then the
    /// same three for rising candles, then the falling and rising line texts.
    /// </summary>
    public static List<ColorConfigurationModel> ChartCandlesColorConfigurationModels(ToolsTheme toolsTheme)
    {
        // The falling-then-rising order holds both for the candle parts and for the two line texts
        // at the end of the list.
        return new List<ColorConfigurationModel>
        {
            new(ChartCandleFallingBody, Chart, TranslationKey.ChartCandleFallingBody, toolsTheme),
            new(ChartCandleFallingBorder, Chart, TranslationKey.ChartCandleFallingBorder, toolsTheme),
            new(ChartCandleFallingWick, Chart, TranslationKey.ChartCandleFallingWick, toolsTheme),

            new(ChartCandleRisingBody, Chart, TranslationKey.ChartCandleRisingBody, toolsTheme),
            new(ChartCandleRisingBorder, Chart, TranslationKey.ChartCandleRisingBorder, toolsTheme),
            new(ChartCandleRisingWick, Chart, TranslationKey.ChartCandleRisingWick, toolsTheme),

            new(ChartFallingLineText, Chart, TranslationKey.ChartFallingLineText, toolsTheme),
            new(ChartRisingLineText, Chart, TranslationKey.ChartRisingLineText, toolsTheme)
        };
    }

    #endregion


    #region Heatmap

    /// <summary>
    /// Returns six heatmap entries: the long and short lines, then text and background for buy
    /// densities and for sell densities.
    /// </summary>
    public static List<ColorConfigurationModel> ChartHeatmapColorConfigurationModels(ToolsTheme toolsTheme)
    {
        // Only the first two entries, the long and short lines, also appear in
        // ChartColorConfigurationModels. The density text and background colors appear only here.
        return new List<ColorConfigurationModel>
        {
            new(ChartHeatmapLongLine, Chart, TranslationKey.ChartHeatmapLongLine, toolsTheme),
            new(ChartHeatmapShortLine, Chart, TranslationKey.ChartHeatmapShortLine, toolsTheme),
            new(ChartHeatmapBuyDensityText, Chart, TranslationKey.ChartHeatmapBuyDensityText, toolsTheme),
            new(ChartHeatmapBuyDensityBackground, Chart, TranslationKey.ChartHeatmapBuyDensityBackground, toolsTheme),
            new(ChartHeatmapSellDensityText, Chart, TranslationKey.ChartHeatmapSellDensityText, toolsTheme),
            new(ChartHeatmapSellDensityBackground, Chart, TranslationKey.ChartHeatmapSellDensityBackground, toolsTheme)
        };
    }

    #endregion


    #region Screener

    /// <summary>
    /// Returns six chart screener entries: buy and sell levels, then text and background for buy
    /// and for sell densities.
    /// </summary>
    public static List<ColorConfigurationModel> ChartScreenerColorConfigurationModels(ToolsTheme toolsTheme)
    {
        // These color values belong to the Chart area. They are separate from the Screener-area
        // density colors returned by ScreenerDensitiesColorConfigurationModels.
        return new List<ColorConfigurationModel>
        {
            new(ChartScreenerBuyLevel, Chart, TranslationKey.ChartScreenerBuyLevel, toolsTheme),
            new(ChartScreenerSellLevel, Chart, TranslationKey.ChartScreenerSellLevel, toolsTheme),
            new(ChartScreenerBuyDensityText, Chart, TranslationKey.ChartScreenerBuyDensityText, toolsTheme),
            new(ChartScreenerBuyDensityBackground, Chart, TranslationKey.ChartScreenerBuyDensityBackground, toolsTheme),
            new(ChartScreenerSellDensityText, Chart, TranslationKey.ChartScreenerSellDensityText, toolsTheme),
            new(ChartScreenerSellDensityBackground, Chart, TranslationKey.ChartScreenerSellDensityBackground, toolsTheme)
        };
    }

    #endregion


    #region Volumes

    /// <summary>
    /// Returns the two volume entries, falling then rising.
    /// </summary>
    public static List<ColorConfigurationModel> ChartVolumesColorConfigurationModels(ToolsTheme toolsTheme)
    {
        // Both entries also appear in ChartColorConfigurationModels with the same keys.
        return new List<ColorConfigurationModel>
        {
            new(ChartFallingVolume, Chart, TranslationKey.ChartFallingVolume, toolsTheme),
            new(ChartRisingVolume, Chart, TranslationKey.ChartRisingVolume, toolsTheme)
        };
    }

    #endregion


    #region Auto Levels and Trends

    /// <summary>
    /// Returns a single-entry list holding the chart auto level line color.
    /// </summary>
    public static List<ColorConfigurationModel> ChartAutoLevelsColorConfigurationModels(ToolsTheme toolsTheme)
    {
        // A one-element list keeps the return type the same as every other group, so callers can
        // treat all groups alike.
        return new List<ColorConfigurationModel>
        {
            new(ChartAutoLevelLine, Chart, TranslationKey.AutoLevelLine, toolsTheme)
        };
    }

    /// <summary>
    /// Returns a single-entry list for the auto trends line. This color value does not appear in
    /// ChartColorConfigurationModels.
    /// </summary>
    public static List<ColorConfigurationModel> ChartAutoTrendsColorConfigurationModels(ToolsTheme toolsTheme)
    {
        // The key AutoTrendsLine has no Chart prefix, like AutoLevelLine above.
        return new List<ColorConfigurationModel>
        {
            new(ChartAutoTrendsLine, Chart, TranslationKey.AutoTrendsLine, toolsTheme)
        };
    }

    #endregion


    #region Volume Profile

    /// <summary>
    /// Returns a single-entry list for the chart horizontal volumes color.
    /// </summary>
    public static List<ColorConfigurationModel> ChartHorizontalVolumeColorConfigurationModels(ToolsTheme toolsTheme)
    {
        // The color value ChartHorizontalVolumes is paired with
        // TranslationKey.ChartHorizontalVolumesText here and in ChartColorConfigurationModels
        // alike.
        return new List<ColorConfigurationModel>
        {
            new(ChartHorizontalVolumes, Chart, TranslationKey.ChartHorizontalVolumesText, toolsTheme)
        };
    }

    #endregion


    #region Natr

    /// <summary>
    /// Returns a single-entry list for the NATR high value color.
    /// </summary>
    public static List<ColorConfigurationModel> ChartNatrColorConfigurationModels(ToolsTheme toolsTheme)
    {
        // The label key is ChartScalpBoardHighlight rather than a NATR-named key. The same pairing
        // is used in ChartColorConfigurationModels, so both places show the same label.
        return new List<ColorConfigurationModel>
        {
            new(ChartNatrHighValue, Chart, TranslationKey.ChartScalpBoardHighlight, toolsTheme)
        };
    }

    #endregion


    #region Rsi

    /// <summary>
    /// Returns seven RSI entries: the main line, the moving-average line, the overbought, oversold
    /// and mid lines, the band fill, and the axis.
    /// </summary>
    public static List<ColorConfigurationModel> ChartRsiColorConfigurationModels(ToolsTheme toolsTheme)
    {
        // Each key starts with RsiColor and mirrors the color value's suffix, for example
        // ChartRsiMaLine with RsiColorMaLine.
        return new List<ColorConfigurationModel>
        {
            new(ChartRsiLine, Chart, TranslationKey.RsiColorLine, toolsTheme),
            new(ChartRsiMaLine, Chart, TranslationKey.RsiColorMaLine, toolsTheme),
            new(ChartRsiOverboughtLine, Chart, TranslationKey.RsiColorOverboughtLine, toolsTheme),
            new(ChartRsiOversoldLine, Chart, TranslationKey.RsiColorOversoldLine, toolsTheme),
            new(ChartRsiMidline, Chart, TranslationKey.RsiColorMidline, toolsTheme),
            new(ChartRsiBandFill, Chart, TranslationKey.RsiColorBandFill, toolsTheme),
            new(ChartRsiAxis, Chart, TranslationKey.RsiColorAxis, toolsTheme)
        };
    }

    #endregion


    #region Open interest

    /// <summary>
    /// Returns the two open interest entries, line and axis.
    /// </summary>
    public static List<ColorConfigurationModel> ChartOpenInterestColorConfigurationModels(ToolsTheme toolsTheme)
    {
        // ChartOpenInterestAxis and its key OpenInterestColorAxis also appear in the histogram
        // list below.
        return new List<ColorConfigurationModel>
        {
            new(ChartOpenInterestLine, Chart, TranslationKey.OpenInterestColorLine, toolsTheme),
            new(ChartOpenInterestAxis, Chart, TranslationKey.OpenInterestColorAxis, toolsTheme)
        };
    }

    /// <summary>
    /// Returns three open interest histogram entries: rising bars, falling bars, and the shared
    /// open interest axis.
    /// </summary>
    public static List<ColorConfigurationModel> ChartOpenInterestHistogramColorConfigurationModels(ToolsTheme toolsTheme)
    {
        // The axis entry repeats the one in ChartOpenInterestColorConfigurationModels with the
        // same color value and key. Both groups therefore address one axis color.
        return new List<ColorConfigurationModel>
        {
            new(ChartOpenInterestHistogramRising, Chart, TranslationKey.OpenInterestHistogramColorRising, toolsTheme),
            new(ChartOpenInterestHistogramFalling, Chart, TranslationKey.OpenInterestHistogramColorFalling, toolsTheme),
            new(ChartOpenInterestAxis, Chart, TranslationKey.OpenInterestColorAxis, toolsTheme)
        };
    }

    #endregion


    #region Stochastic

    /// <summary>
    /// Returns seven stochastic entries: the K and D lines, the overbought, oversold and mid lines,
    /// the band fill, and the axis.
    /// </summary>
    public static List<ColorConfigurationModel> ChartStochasticColorConfigurationModels(ToolsTheme toolsTheme)
    {
        // The layout matches the RSI list entry for entry, except that the K and D lines take the
        // place of the main and moving-average lines.
        return new List<ColorConfigurationModel>
        {
            new(ChartStochasticKLine, Chart, TranslationKey.StochasticColorKLine, toolsTheme),
            new(ChartStochasticDLine, Chart, TranslationKey.StochasticColorDLine, toolsTheme),
            new(ChartStochasticOverboughtLine, Chart, TranslationKey.StochasticColorOverboughtLine, toolsTheme),
            new(ChartStochasticOversoldLine, Chart, TranslationKey.StochasticColorOversoldLine, toolsTheme),
            new(ChartStochasticMidline, Chart, TranslationKey.StochasticColorMidline, toolsTheme),
            new(ChartStochasticBandFill, Chart, TranslationKey.StochasticColorBandFill, toolsTheme),
            new(ChartStochasticAxis, Chart, TranslationKey.StochasticColorAxis, toolsTheme)
        };
    }

    #endregion

    #endregion


    #region Screener

    /// <summary>
    /// Returns four Screener-area general entries: background, grid, text and separator.
    /// </summary>
    public static List<ColorConfigurationModel> ScreenerGeneralColorConfigurationModels(ToolsTheme toolsTheme)
    {
        // The first three entries reuse the chart translation keys ChartBackground, ChartGrid and
        // ChartText, so they show the same labels as the chart settings while pointing at Screener
        // color values. Only the separator has a Screener key of its own.
        return new List<ColorConfigurationModel>
        {
            new(ScreenerBackground, Screener, TranslationKey.ChartBackground, toolsTheme),
            new(ScreenerGrid, Screener, TranslationKey.ChartGrid, toolsTheme),
            new(ScreenerText, Screener, TranslationKey.ChartText, toolsTheme),
            new(ScreenerSeparator, Screener, TranslationKey.ScreenerSeparator, toolsTheme)
        };
    }

    /// <summary>
    /// Returns five Screener-area density entries: bid and ask fills, bid and ask texts, and the
    /// highlighted density.
    /// </summary>
    public static List<ColorConfigurationModel> ScreenerDensitiesColorConfigurationModels(ToolsTheme toolsTheme)
    {
        // Fills come before texts, and bid comes before ask within each pair.
        return new List<ColorConfigurationModel>
        {
            new(ScreenerBidDensity, Screener, TranslationKey.ScreenerBidDensity, toolsTheme),
            new(ScreenerAskDensity, Screener, TranslationKey.ScreenerAskDensity, toolsTheme),
            new(ScreenerBidDensityText, Screener, TranslationKey.ScreenerBidDensityText, toolsTheme),
            new(ScreenerAskDensityText, Screener, TranslationKey.ScreenerAskDensityText, toolsTheme),
            new(ScreenerHighlightedDensity, Screener, TranslationKey.ScreenerHighlightedDensity, toolsTheme)
        };
    }

    #endregion


    #region Spreadsheet

    /// <summary>
    /// Returns five Spreadsheet-area general entries: background, separator, text, highlighted and
    /// filtered.
    /// </summary>
    public static List<ColorConfigurationModel> SpreadsheetGeneralColorConfigurationModels(ToolsTheme toolsTheme)
    {
        // Each key here has the same name as its color value.
        return new List<ColorConfigurationModel>
        {
            new(SpreadsheetBackground, Spreadsheet, TranslationKey.SpreadsheetBackground, toolsTheme),
            new(SpreadsheetSeparator, Spreadsheet, TranslationKey.SpreadsheetSeparator, toolsTheme),
            new(SpreadsheetText, Spreadsheet, TranslationKey.SpreadsheetText, toolsTheme),
            new(SpreadsheetHighlighted, Spreadsheet, TranslationKey.SpreadsheetHighlighted, toolsTheme),
            new(SpreadsheetFiltered, Spreadsheet, TranslationKey.SpreadsheetFiltered, toolsTheme)
        };
    }

    /// <summary>
    /// Returns the two Spreadsheet-area text colors for increased and decreased values.
    /// </summary>
    public static List<ColorConfigurationModel> SpreadsheetPairsAndValuesColorConfigurationModels(ToolsTheme toolsTheme)
    {
        // Increased comes first, then decreased.
        return new List<ColorConfigurationModel>
        {
            new(SpreadsheetValueIncreasedText, Spreadsheet, TranslationKey.SpreadsheetValueIncreasedText, toolsTheme),
            new(SpreadsheetValueDecreasedText, Spreadsheet, TranslationKey.SpreadsheetValueDecreasedText, toolsTheme)
        };
    }

    #endregion


    #region Main application

    /// <summary>
    /// Returns two ApplicationDynamic-area entries for the border shown when a level triggers, one
    /// for the instrument and one for the tab.
    /// </summary>
    public static List<ColorConfigurationModel> ApplicationColorConfigurationModels(ToolsTheme toolsTheme)
    {
        // The keys drop the App prefix that the color values carry, for example
        // AppLevelTriggeredBorderTab with LevelTriggeredBorderTab.
        return new List<ColorConfigurationModel>
        {
            new(AppLevelTriggeredBorderInstrument, ApplicationDynamic,
                TranslationKey.LevelTriggeredBorderInstrument, toolsTheme),
            new(AppLevelTriggeredBorderTab, ApplicationDynamic,
                TranslationKey.LevelTriggeredBorderTab, toolsTheme)
        };
    }

    /// <summary>
    /// Returns the two ApplicationDynamic-area overlay clock entries, time text and pair text.
    /// </summary>
    public static List<ColorConfigurationModel> ApplicationOverlayClocksColorConfigurationModels(ToolsTheme toolsTheme)
    {
        // The keys end in Color, unlike the color values, for example OverlayClockTimeTextColor.
        return new List<ColorConfigurationModel>
        {
            new(AppOverlayClockTimeText, ApplicationDynamic, TranslationKey.OverlayClockTimeTextColor, toolsTheme),
            new(AppOverlayClockPairText, ApplicationDynamic, TranslationKey.OverlayClockPairTextColor, toolsTheme)
        };
    }

    #endregion
    
    #region Order book trade panels

    /// <summary>
    /// Returns seven ApplicationDynamic-area entries: the three PnL colors (profit, loss, text),
    /// then four trade panel colors (background, border, text, highlight).
    /// </summary>
    public static List<ColorConfigurationModel> OrderBookTradePanelsColorConfigurationModels(ToolsTheme toolsTheme)
    {
        // The first three entries are the same as the first three of
        // OrderBookPnlColorConfigurationModels, and the last four are the same as the whole of
        // OrderBookVolumePanelColorConfigurationModels. A change to one of these colors must be
        // made in every list that holds it.
        return new List<ColorConfigurationModel>
        {
            new(AppOrderBookPnlProfit, ApplicationDynamic, TranslationKey.PnlProfit, toolsTheme),
            new(AppOrderBookPnlLoss, ApplicationDynamic, TranslationKey.PnlLoss, toolsTheme),
            new(AppOrderBookPnlText, ApplicationDynamic, TranslationKey.PnlText, toolsTheme),

            new(AppOrderBookTradePanelBackground, ApplicationDynamic, TranslationKey.TradePanelBackground, toolsTheme),
            new(AppOrderBookTradePanelBorder, ApplicationDynamic, TranslationKey.TradePanelBorder, toolsTheme),
            new(AppOrderBookTradePanelText, ApplicationDynamic, TranslationKey.TradePanelText, toolsTheme),
            new(AppOrderBookTradePanelHighlight, ApplicationDynamic, TranslationKey.TradePanelHighlight, toolsTheme)
        };
    }

    /// <summary>
    /// Returns ten entries in two areas. The first six use ApplicationDynamic: PnL profit, loss and
    /// text, then the PnL panel's text, background and border. The last four use OrderBook:
    /// background and text for the stop-loss and take-profit PnL badge in its profit and loss
    /// forms.
    /// </summary>
    public static List<ColorConfigurationModel> OrderBookPnlColorConfigurationModels(ToolsTheme toolsTheme)
    {
        // This is the only group that mixes areas, so a caller must not assume that all entries in
        // one list share one area value.
        return new List<ColorConfigurationModel>
        {
            new(AppOrderBookPnlProfit, ApplicationDynamic, TranslationKey.PnlProfit, toolsTheme),
            new(AppOrderBookPnlLoss, ApplicationDynamic, TranslationKey.PnlLoss, toolsTheme),
            new(AppOrderBookPnlText, ApplicationDynamic, TranslationKey.PnlText, toolsTheme),
            new(AppOrderBookPnlPanelText, ApplicationDynamic, TranslationKey.PnlPanelStyleText, toolsTheme),
            new(AppOrderBookPnlPanelBackground, ApplicationDynamic, TranslationKey.PnlPanelBackground, toolsTheme),
            new(AppOrderBookPnlPanelBorder, ApplicationDynamic, TranslationKey.PnlPanelBorder, toolsTheme),
            new(OrderBookSlTpPnlBadgeProfitBackground, OrderBook, TranslationKey.SlTpPnlBadgeProfitBackgroundColor, toolsTheme),
            new(OrderBookSlTpPnlBadgeProfitText, OrderBook, TranslationKey.SlTpPnlBadgeProfitTextColor, toolsTheme),
            new(OrderBookSlTpPnlBadgeLossBackground, OrderBook, TranslationKey.SlTpPnlBadgeLossBackgroundColor, toolsTheme),
            new(OrderBookSlTpPnlBadgeLossText, OrderBook, TranslationKey.SlTpPnlBadgeLossTextColor, toolsTheme)
        };
    }

    /// <summary>
    /// Returns the four ApplicationDynamic-area trade panel entries: background, border, text and
    /// highlight.
    /// </summary>
    public static List<ColorConfigurationModel> OrderBookVolumePanelColorConfigurationModels(ToolsTheme toolsTheme)
    {
        // These four entries match the last four of OrderBookTradePanelsColorConfigurationModels
        // in order and key. This list is that group without the PnL colors.
        return new List<ColorConfigurationModel>
        {
            new(AppOrderBookTradePanelBackground, ApplicationDynamic, TranslationKey.TradePanelBackground, toolsTheme),
            new(AppOrderBookTradePanelBorder, ApplicationDynamic, TranslationKey.TradePanelBorder, toolsTheme),
            new(AppOrderBookTradePanelText, ApplicationDynamic, TranslationKey.TradePanelText, toolsTheme),
            new(AppOrderBookTradePanelHighlight, ApplicationDynamic, TranslationKey.TradePanelHighlight, toolsTheme)
        };
    }

    #endregion
}
