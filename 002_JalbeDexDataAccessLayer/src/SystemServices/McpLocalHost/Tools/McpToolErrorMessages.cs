namespace JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Tools;

/// <summary>
/// Error texts the quote-side tools return through EncodeError.
/// </summary>
public static class QuoteServiceConstants
{
    public const string UnknownExchangeErrorMessage = "Unknown exchange or market type.";
    public const string InvalidPairErrorMessage = "Currency pair not found for this exchange and market.";
    public const string FundingNotFoundForPairErrorMessage = "No funding data for this pair.";
}

/// <summary>
/// Error texts of the open interest tool.
/// </summary>
public static class MexcMcpErrors
{
    public const string IntervalRequiredErrorMessage = "Interval is required (e.g. 5m, 1h).";
}

/// <summary>
/// Error text of the order book tool when the wait for the book is cancelled.
/// </summary>
public static class GeneratorExceptionMessages
{
    public const string OrderBookSyncCancelledErrorMessage = "Order book sync was cancelled.";
}

/// <summary>
/// Error texts of the quote and screener snapshot tools.
/// </summary>
public static class JalbeDexMcpToolResultErrors
{
    public const string ExchangeOrMarketTypeInvalid = "Exchange or market type is invalid; pass both or neither.";
    public const string NoPairsForExchangeType = "No instruments are loaded for this exchange.";
    public const string NoPairsForMarketType = "No instruments of this market type on this exchange.";
    public const string NoPairsForQuoteAsset = "No instruments with this quote asset on this market.";
    public const string CurrencyPairNotFoundForPair = "Currency pair not found for this exchange and market.";
    public const string PairExchangeMarketMismatch = "The pair found belongs to another exchange or market.";
    public const string ScreenerExchangeNotSupportedForBookProv = "The screener does not support this exchange.";
    public const string ScreenerMarketConfigMissing = "The screener has no configuration for this market.";
    public const string ScreenerDensityLevelInvalid = "Level must be newbids, newasks or droppedbids.";
}

/// <summary>
/// Error texts of the heatmap snapshot tool.
/// </summary>
public static class ApiErrorMessages
{
    public const string HeatmapMcpStartEndTandemErrorMessage = "Pass both startTime and endTime, or neither (to use lookbackHours).";
    public const string HeatmapMcpEndTimeMustExceedStartTimeErrorMessage = "endTime must be after startTime.";
    public const string HeatmapMcpInvalidSubscribeModeErrorMessage = "subscribeMode must be supportLevels, supportLevelsHeatmap or heatmap.";
}

/// <summary>
/// Subscribe modes get_heatmap_snapshot accepts, in the lower case it compares them in.
/// </summary>
public static class HeatmapSubscribeModes
{
    public const string SupportLevels = "supportlevels";
    public const string SupportLevelsHeatmap = "supportlevelsheatmap";
    public const string Heatmap = "heatmap";
}
