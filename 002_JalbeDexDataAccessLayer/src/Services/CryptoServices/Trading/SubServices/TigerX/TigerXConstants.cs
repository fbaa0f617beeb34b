namespace JalbeDex.DataAccessLayer
{
    public static partial class Constants
    {
        /// <summary>
        /// Hidden string table TigerXApi reads as Constants.vk.X (its REST paths, parameter names and
        /// literals); each member is declared with no text.
        /// </summary>
        public static class vk
        {
        /// <summary>
        /// Parameter names, REST paths and literals share one alphabetical list. TigerXApi reads
        /// them by member name, so a rename shows up as a compile error at each use.
        /// </summary>
        public static string AlgoOrderId => string.Empty;
        public static string AlgoOrderType => string.Empty;
        public static string ApplicationJson => string.Empty;
        public static string Begin => string.Empty;
        public static string BusinessType => string.Empty;
        public static string ClientOrderId => string.Empty;
        public static string ConditionType => string.Empty;
        public static string ConditionalPrice => string.Empty;
        public static string ConditionalTriggerPrice => string.Empty;
        public static string ConditionalTriggerType => string.Empty;
        public static string End => string.Empty;
        public static string Exchange => string.Empty;
        public static string ExchangeType => string.Empty;
        public static string False => string.Empty;
        public static string Leverage => string.Empty;
        public static string LimitPrice => string.Empty;
        public static string OrderId => string.Empty;
        public static string OrderQty => string.Empty;
        public static string OrderType => string.Empty;
        public static string Page => string.Empty;
        public static string PageNum => string.Empty;
        public static string PageSize => string.Empty;
        public static string PositionSide => string.Empty;
        public static string QuoteOrderQty => string.Empty;
        public static string ReduceOnly => string.Empty;
        public static string Side => string.Empty;
        public static string SlPrice => string.Empty;
        public static string SlTriggerPrice => string.Empty;
        public static string SlTriggerType => string.Empty;
        public static string Sym => string.Empty;
        public static string TigerXDefaultHttp => string.Empty;
        public static string TigerXEndpointAlgoOrder => string.Empty;
        public static string TigerXEndpointCancelAllOrders => string.Empty;
        public static string TigerXEndpointLeverage => string.Empty;
        public static string TigerXEndpointOpenAlgoOrders => string.Empty;
        public static string TigerXEndpointOpenOrders => string.Empty;
        public static string TigerXEndpointOrder => string.Empty;
        public static string TigerXEndpointPortfolioAssets => string.Empty;
        public static string TigerXEndpointPositions => string.Empty;
        public static string TigerXEndpointSetLeverage => string.Empty;
        public static string TigerXEndpointTime => string.Empty;
        public static string TimeInForce => string.Empty;
        public static string TpPrice => string.Empty;
        public static string TpTriggerPrice => string.Empty;
        public static string TpTriggerType => string.Empty;
        public static string True => string.Empty;
        public static string ZeroFilter => string.Empty;
        }
    }
}
