namespace JalbeDex.DataAccessLayer;

// Message and asset tables the trading services read and no file held. Names follow the callers.

public static class NotificationMessages
{
    /// <summary>
    /// Both this and the next text report a missing API key; they are separate constants, so
    /// editing one leaves the other as it is.
    /// </summary>
    public const string NoActiveApiKeysAvailable = "No active API key";
    public const string FailedToFindAnyActiveApiKeys = "No active API key was found for the exchange";
    public const string FailedToExecuteRequestedOperation = "The requested operation could not be executed";
    public const string AlignedPositionNotFound = "No position is open on this pair";
    public const string StopOrderNotApplicableForCurrencyPairType = "Stop orders are not available for this pair type";
    public const string FailedToPlaceOrder = "The order could not be placed";
    public const string CompletedEmergencyUnwind = "Emergency unwind completed";
    public const string CompletedEmergencyUnwindDescription = "All orders were cancelled and all positions closed";
    public const string BreakEvenStopPriceNotFound = "No break-even stop price could be found for the position";
}

public static class S
{
    public const string BinanceServiceErrorTitle = "Binance";
    public const string BinanceServiceThereIsNoOpenPosition = "There is no open position";
    public const string LighterServiceTitle = "Lighter";
    public const string LighterServicePlacingOrder = "Placing order";
    public const string LighterServiceSettingStopLoss = "Setting stop loss";
    public const string LighterServiceSettingTakeProfit = "Setting take profit";
    public const string LighterServiceChangingLeverage = "Changing leverage";
    public const string LighterServiceCancelingOrder = "Cancelling order";
    public const string LighterServiceNotInitialized = "The Lighter service is not initialized";
    public const string LighterServiceFailedSendTransaction = "The transaction could not be sent";
    public const string LighterServiceDidNotClean = "The orders could not be cleaned up";
    public const string LighterServiceCannotParseMarketIndex = "The market index could not be read";
    public const string LighterServiceInvalidCredentialsFormat = "The credentials have an invalid format";
    /// <summary>
    /// Same text as LighterServiceInvalidCredentialsFormat above, held in a separate constant.
    /// </summary>
    public const string LighterInvalidCredentialsFormat = "The credentials have an invalid format";
    /// <summary>
    /// The trailing space here and the leading semicolon of the next constant let the two be joined
    /// around the field's value, e.g. "The market index field contains abc; expected a number, e.g.
    /// 0 or 1".
    /// </summary>
    public const string LighterServiceMarketIndexFieldContains = "The market index field contains ";
    public const string LighterServiceMarketIndexFieldExamples = "; expected a number, e.g. 0 or 1";
    public const string LighterServiceErrorPrefix = "Lighter error: ";
    public const string LighterServiceErrorSuffix = "";
}

public static class Global
{
    public const string StableCoin = "USDT";
    public const string NativeCurrency = "GT";
}

public static class StableCoin
{
    public const string USD_T = "USDT";
    public const string USD_C = "USDC";
}

public static class Localize
{
    public const string Error = "Error";
    public const string OppositePriceError = "The price is on the wrong side of the market";
    public const string PositionNotHeld = "No position is held";
    public const string SlTpNotSupported = "Stop loss and take profit are not supported here";
    public const string SlTpBeforePosition = "Open a position before setting stop loss or take profit";
    public const string BTC = "BTC";
    public const string USDT = "USDT";
}

public static class Lng
{
    public const string Trade_PositionNotFound = "Position not found";
    public const string Trade_NoOpenedPosition = "There is no open position";
    public const string Trade_StopOrdersUnsupported = "Stop orders are not supported";
    public const string Trade_MayNotBeActivated = "The order may not be activated";
    public const string Mex_NoIdPosition = "The position has no id";
    public const string BTC = "BTC";
    public const string USDT = "USDT";
}

public static class TradingConstants
{
    public static class PositionStrings
    {
        public const string StopLossTakeProfitErrorDefaultTitle = "Stop loss / take profit";
        public const string PriceEqualToMarketUseTrailingStopLoss = "The price equals the market price; use a trailing stop";
        public const string NoPositionToClose = "There is no position to close";
        public const string ClosePositionErrorDefaultTitle = "Close position";
        public const string NoActivePositionOnThisSymbol = "There is no active position on this symbol";
    }

    public static class DefaultReferenceAssets
    {
        public const string Usdt = "USDT";
        public const string Usdc = "USDC";
    }
}

public static class TradeNotifications
{
    public const string Data_Position_Not_Found_Header = "Position";
    public const string Data_Position_Not_Found_Message = "The position was not found";
}

public static class Notifications
{
    /// <summary>
    /// These texts are methods, so a caller gets the current text at run time. The const texts are
    /// copied into calling code when it is compiled, so callers in another assembly keep a const's
    /// old text until they are rebuilt.
    /// </summary>
    public static string Trade_ClosePosition_Title() => "Close position";
    public static string Trade_ClosePosition_Position_Is_Null() => "There is no position to close";
    public static string Trade_ReversePosition_Position_Is_Null() => "There is no position to reverse";
    public static string Trade_StopLimitVisualPosition_Title() => "Stop order";
    public static string Trade_StopLimitVisualPosition_Position_Is_Null() => "There is no position for the stop order";
    public static string Trade_StopLimitVisualPosition_Price_Incorrect() => "The stop price is incorrect";
}

public static class LogMessages
{
    public const string InternalErrorOccurredCheckLogs = "An internal error occurred; see the logs";
}

public static class AppMessages
{
    public const string PairNotFoundBinance = "The pair was not found on Binance";
}

public static class Resources
{
    public const string CurrencyPairCannotBeFound = "The currency pair cannot be found";
    public const string SubscriptionListenKeyShouldNotBeNull = "The subscription listen key should not be null";
}

public static partial class Constants
{
    /// <summary>Binance's code for a cancel of an order that is no longer open.</summary>
    public static class ErrorCode
    {
        /// <summary>
        /// Kept as text, so a numeric error code has to be turned into a string first: -2011
        /// compares equal only as "-2011".
        /// </summary>
        public const string OrderAlreadyGoneOrCanceled = "-2011";
    }

    public static class ErrorMessages
    {
        public const string OrderNotFound = "Unknown order";
    }

    /// <summary>
    /// Usdt and BASE_CURRENCY hold the same text but are distinct constants; changing one does not
    /// change the other.
    /// </summary>
    public const string Usdt = "USDT";
    public const string BASE_CURRENCY = "USDT";
    public const string SECOND_BASE_CURRENCY = "USDC";
    /// <summary>
    /// Inside BinanceTradeSubService the unqualified name MarginAsset resolves to that class's own
    /// constant (USDT), not to this one.
    /// </summary>
    public const string MarginAsset = "USDC";
    /// <summary>
    /// .NET custom format with at least one integer digit and up to eight decimals, trailing zeros
    /// dropped: 1.50000000 prints as 1.5 and 0.123456789 as 0.12345679.
    /// </summary>
    public const string COIN_PRICE_FORMAT = "0.########";

    public const string NEXT_CORE_WORDING1 = "Density changed: ";
    /// <summary>
    /// Pieces 2 to 4 end or start with spaces so they can be joined around values into one
    /// sentence, e.g. "The density at 100 changed by more than 5%".
    /// </summary>
    public const string NEXT_CORE_WORDING2 = "The density at ";
    public const string NEXT_CORE_WORDING3 = " changed by more than ";
    public const string NEXT_CORE_WORDING4 = "%";
}

public static class AC
{
    public const string ConvertationExceptionCurrencyPair = "The currency pair of the update could not be found";
}

public static partial class Strings
{
    public const string This_exchange_feature_is_not_supported_yet = "This exchange feature is not supported yet";
    public const string Not_supported = "Not supported";
    public const string CurrencyPairNotFoundInCache = "The currency pair was not found in the cache";
    public const string HTX_ = "HTX";
    /// <summary>
    /// The braces hold a named placeholder in the form of a Microsoft.Extensions.Logging message
    /// template; string.Format does not accept named placeholders and throws a FormatException on
    /// this text.
    /// </summary>
    public const string UpdateEventDataIsNull = "The update event has no data: {UpdateEvent}";
    public const string CurrencyPairIsNotFoundInTheDatabase = "The currency pair {Symbol} is not found in the database";
    public const string SubscriptionManager_IsWebsocketReconnection = "The websocket is reconnecting";
    public const string NotificationError = "Error";
    public static string TigerX_OnRestoreConnectionsAsync_TimeoutExceed() => "TigerX: the websocket login timed out";
    public static string TigerX_OnRestoreConnectionsAsync_LoginError() => "TigerX: the websocket login failed";
    public static string TigerX_ExceptionErrorDescriptionCheckLogs() => "See the logs for details";
    public static string TigerX_PairIsNotFoundInsideTheDatabaseSubManager() => "TigerX: the pair of the update is not found in the database";
}

public static class TigerXTexts
{
    public const string WarningTitle = "TigerX";
    public const string FailedCancelAllOrders = "The orders could not be cancelled";
    public const string IsNotFoundPosition = "Position not found";
    public const string IsNotFoundPositionOrPair = "No position or pair was found";
    public const string SlAndTpSupportedOnFuturesOnly = "Stop loss and take profit are supported on futures only";
}

public static class StopLossTakeProfitText
{
    public const string Warning2 = "The price is inside the spread, so it is neither a stop loss nor a take profit";
}

/// <summary>Settlement currencies of Kucoin futures accounts (USDT is reported under two names).</summary>
public static class AvailableStableCoins
{
    public static class Upper
    {
        public const string USD_T = "USDT";
        public const string USD_T_Kucoin = "USDTM";
        public const string USD_C = "USDC";
    }
}
