namespace JalbeDex.DataAccessLayer;

// Log and message texts of the market-data services.

public static partial class Strings
{
    /// <summary>
    /// Callers pass one argument for each braced name, in the order the names appear.
    /// </summary>
    public const string InfoSubService_CryptoCom_InitializeService = "Initializing {ExchangeType} exchange info";
    /// <summary>
    /// CryptoCom and Coinbase share identical text, so the exchange shows in the log only through
    /// {ExchangeType}.
    /// </summary>
    public const string InfoSubService_Coinbase_InitializeService = "Initializing {ExchangeType} exchange info";
    public const string InfoSubService_CryptoCom_InitializeSucceeded = "{ExchangeType} exchange info initialized: {Count} pairs";
    public const string InfoSubService_Coinbase_InitializeSucceeded = "{ExchangeType} exchange info initialized: {Count} pairs";
    /// <summary>
    /// {Attempt} tells apart repeated tries for the same exchange in the log.
    /// </summary>
    public const string InfoSubService_Base_ExchangeInitializeTimedOut = "{ExchangeType} exchange info timed out (attempt {Attempt})";
    public const string InfoSubService_Base_ExchangeInitializeFailed = "{ExchangeType} exchange info failed (attempt {Attempt}): {Error}";
    public const string ExchangeInfoSubService_Base_InitializeFailed = "{ExchangeType} exchange info could not be initialized";
}

public static class InfoTicks
{
    public const string TradeTicks = "Trade ticks";
    public const string TradeTickTimeframeLimit = "History limited to {Duration}";
    public const string AvailableDataRange = "Data available from {From} to {To}";
    public const string NoExistingKlineData = "No stored data";
    public const string ExistingUpdateFound = "Stored data ends at {EventTime} ({EventTimeUtc})";
    public const string ExistingUpdateDataSufficient = "Stored data from {Start} covers the earliest time {Earliest}";
    public const string CalculatedEarliestTimeBasedOnDuration = "Earliest time from the duration: {EventTime} ({EventTimeUtc})";
    public const string StartingHistoricalTradeUpdate = "Starting history update up to {EndTime}";
    public const string NoMoreHistoricalTradeData = "No more history";
    public const string HistoricalTradeReachedEarliestTime = "History reached the earliest time {Earliest}";
    public const string HistoricalTradeCancelled = "History update cancelled";
    public const string HistoricalTradeTickFetchCompleted = "History fetched: {Pages} pages, {Ticks} ticks";
}

public static class WarnTicks
{
    public const string Reconnecting = "Reconnecting";
    public const string Reconnected = "Reconnected";
}

public static class DebugTicks
{
    public const string HistoricalTradePageProgress = "History page {Page}: {Count} ticks, oldest {Oldest}";
}

public static class ErrorTicks
{
    public const string ObjectDisposed = "Stopped: object disposed";
    public const string FetchBatchRetryDelay = "History page failed; retrying after a delay";
    public const string StreamEnded = "Stream {Label} ended";
    public const string StreamFailed = "Stream {Label} failed";
    public const string OnBeforeRestartCleanup = "Cleanup before restarting {Label} failed";
}

public static class VerbTicks
{
    public const string SubscribeTrade = "SubscribeTrade";
    public const string SubscribeHistoricalTrade = "SubscribeHistoricalTrade";
}

public static class LogActor
{
    public const string ExchangeTradeTicksServiceFactory = "ExchangeTradeTicksServiceFactory";
}

public static class InternalLocale
{
    public const string UnsupportedMarketTypeError = "Unsupported market type";
    public const string SourceLock = "Trade history request failed";
}

public static class Localized
{
    public const string Name = "Clock skew";
    public const string ClockSkewDescription = "The computer's clock differs from the exchange's time. Synchronise the system clock.";
}

/// <summary>
/// Hidden string table read as ExchangeServiceErrorResource.X(); each member is declared with no text.
/// </summary>
internal static class ExchangeServiceErrorResource
{
    /// <summary>
    /// A caller formatting any of these gets an empty string, and string.Format on an empty format
    /// also yields empty output whatever the arguments.
    /// </summary>
    public static string MKvUu() => string.Empty;
    public static string MQJYs() => string.Empty;
    public static string MRCPs() => string.Empty;
}

public static class SignalData
{
    public const string SignalLevelTriggered = "Level triggered";
    public const string SignalZoneTriggered = "Zone triggered";
    public const string SignalTypeLevel = "level";
    public const string SignalTypeZone = "zone";
    /// <summary>
    /// Each label starts with a newline, so appending them after a title puts every field on its
    /// own line.
    /// </summary>
    public const string SignalTickerLabel = "\nTicker: ";
    public const string SignalExchangeLabel = "\nExchange: ";
    public const string SignalMarketTypeLabel = "\nMarket: ";
    public const string SignalPriceLabel = "\nPrice: ";
}
