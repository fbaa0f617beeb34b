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
