// Stand-in for Kucoin.Net (not served here): the KuCoin models the project reads. The stand-in clients fill them from the stand-in
// exchange; a value the stand-in exchange does not keep stays null. Futures quantities are contracts (lots).
using Kucoin.Net.Enums;

namespace Kucoin.Net.Objects.Models
{
    public class KucoinOrderId
    {
        public string Id { get; set; } = string.Empty;
        public string? ClientOrderId { get; set; }
    }

    /// <summary>One page of results.</summary>
    public class KucoinPaginated<T>
    {
        public int CurrentPage { get; set; }
        public int PageSize { get; set; }
        public int TotalItems { get; set; }
        public T[] Items { get; set; } = [];
    }

    public class KucoinApiKeyInfo
    {
        public string ApiKey { get; set; } = string.Empty;
    }

    public class KucoinKline
    {
        public DateTime OpenTime { get; set; }
        public decimal OpenPrice { get; set; }
        public decimal HighPrice { get; set; }
        public decimal LowPrice { get; set; }
        public decimal ClosePrice { get; set; }
        public decimal Volume { get; set; }
        public decimal QuoteVolume { get; set; }
    }

    public class KucoinLeverageUpdate
    {
        public decimal Leverage { get; set; }
    }
}

namespace Kucoin.Net.Objects.Models.Spot
{
    public class KucoinSymbol
    {
        public string Symbol { get; set; } = string.Empty;
        public string BaseAsset { get; set; } = string.Empty;
        public string QuoteAsset { get; set; } = string.Empty;
        public string FeeAsset { get; set; } = string.Empty;
        public decimal BaseMinQuantity { get; set; }
        public decimal BaseMaxQuantity { get; set; }
        public decimal QuoteMinQuantity { get; set; }
        public decimal BaseIncrement { get; set; }
        public decimal QuoteIncrement { get; set; }
        public decimal PriceIncrement { get; set; }
        public bool EnableTrading { get; set; }
    }

    public class KucoinTick
    {
        public string Symbol { get; set; } = string.Empty;
        public decimal? LastPrice { get; set; }
        public decimal? LastQuantity { get; set; }
        public decimal? BestBidPrice { get; set; }
        public decimal? BestAskPrice { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class Kucoin24HourStat
    {
        public string Symbol { get; set; } = string.Empty;
        public decimal? LastPrice { get; set; }
        public decimal? HighPrice { get; set; }
        public decimal? LowPrice { get; set; }
        public decimal? Volume { get; set; }
        public decimal? QuoteVolume { get; set; }
        public decimal? ChangePrice { get; set; }
        public decimal? ChangePercentage { get; set; }
    }

    public class KucoinTrade
    {
        public long Sequence { get; set; }
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public OrderSide Side { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class KucoinUserTrade
    {
        public string Id { get; set; } = string.Empty;
        public string OrderId { get; set; } = string.Empty;
        public string Symbol { get; set; } = string.Empty;
        public OrderSide Side { get; set; }
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public decimal Fee { get; set; }
        public string? FeeAsset { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class KucoinAccount
    {
        public string Asset { get; set; } = string.Empty;
        public AccountType Type { get; set; }
        public decimal Total { get; set; }
        public decimal Available { get; set; }
        public decimal Holds { get; set; }
    }

    public class KucoinTradeFee
    {
        public string Symbol { get; set; } = string.Empty;
        public decimal TakerFeeRate { get; set; }
        public decimal MakerFeeRate { get; set; }
    }

    public class KucoinOrder
    {
        public string Id { get; set; } = string.Empty;
        public string? ClientOrderId { get; set; }
        public string Symbol { get; set; } = string.Empty;
        public OrderSide Side { get; set; }
        public OrderType Type { get; set; }
        public decimal? Price { get; set; }
        public decimal? StopPrice { get; set; }
        public decimal? Quantity { get; set; }
        public decimal? QuoteQuantity { get; set; }
        public decimal QuantityFilled { get; set; }
        public bool IsActive { get; set; }
        public DateTime CreateTime { get; set; }
    }
}

namespace Kucoin.Net.Objects.Models.Spot.Socket
{
    public class KucoinStreamOrderNewUpdate
    {
        public string OrderId { get; set; } = string.Empty;
        public string Symbol { get; set; } = string.Empty;
        public OrderSide Side { get; set; }
        public OrderType OrderType { get; set; }
        public ExtendedOrderStatus? Status { get; set; }
        public decimal Price { get; set; }
        public decimal OriginalQuantity { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class KucoinStreamOrderUpdate
    {
        public string OrderId { get; set; } = string.Empty;
        public string Symbol { get; set; } = string.Empty;
        public OrderSide Side { get; set; }
        public OrderType OrderType { get; set; }
        public ExtendedOrderStatus? Status { get; set; }
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public decimal OriginalQuantity { get; set; }
        public decimal OriginalValue { get; set; }
        public decimal QuantityFilled { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class KucoinStreamOrderMatchUpdate
    {
        public string OrderId { get; set; } = string.Empty;
        public string Symbol { get; set; } = string.Empty;
        public decimal MatchPrice { get; set; }
        public decimal MatchQuantity { get; set; }
        public FeeType FeeType { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class KucoinStreamSnapshot
    {
        public string Symbol { get; set; } = string.Empty;
        public decimal? LastPrice { get; set; }
        public KucoinStreamMarketChange MarketChange24h { get; set; } = new();
    }

    public class KucoinStreamMarketChange
    {
        public decimal ChangeRate { get; set; }
        public decimal ChangePrice { get; set; }
        public decimal Volume { get; set; }
        public decimal VolumeValue { get; set; }
    }

    public class KucoinStreamMatch
    {
        public long Sequence { get; set; }
        public string Symbol { get; set; } = string.Empty;
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public OrderSide Side { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class KucoinStreamCandle
    {
        public string Symbol { get; set; } = string.Empty;
        public Objects.Models.KucoinKline Candles { get; set; } = new();
    }

    public class KucoinBalanceUpdate
    {
        public string Asset { get; set; } = string.Empty;
        public decimal Total { get; set; }
        public decimal Available { get; set; }
        public decimal Hold { get; set; }
        public DateTime Timestamp { get; set; }
    }
}

namespace Kucoin.Net.Objects.Models.Futures
{
    public class KucoinContract
    {
        public string Symbol { get; set; } = string.Empty;
        public string BaseAsset { get; set; } = string.Empty;
        public string QuoteAsset { get; set; } = string.Empty;
        public decimal Multiplier { get; set; }
        public decimal LotSize { get; set; }
        public decimal TickSize { get; set; }
        public decimal MaxLeverage { get; set; }
        public decimal? MarkPrice { get; set; }
        public decimal? LastTradePrice { get; set; }
        public decimal Volume24H { get; set; }
        public decimal PriceChangePercentage { get; set; }
        /// <summary>The funding rate fed for the contract (null when none was).</summary>
        public decimal? FundingFeeRate { get; set; }
        public DateTime? NextFundingRateTime { get; set; }
    }

    public class KucoinFuturesKline : Objects.Models.KucoinKline
    {
    }

    public class KucoinFuturesTrade
    {
        public long Sequence { get; set; }
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public OrderSide Side { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class KucoinFuturesOrder
    {
        public string Id { get; set; } = string.Empty;
        public string? ClientOrderId { get; set; }
        public string Symbol { get; set; } = string.Empty;
        public OrderSide Side { get; set; }
        public OrderType Type { get; set; }
        public OrderStatus Status { get; set; }
        public decimal? Price { get; set; }
        public decimal? AveragePrice { get; set; }
        public decimal? StopPrice { get; set; }
        public StopCondition? StopOrderType { get; set; }
        public decimal? Quantity { get; set; }
        public decimal QuantityFilled { get; set; }
        public bool ReduceOnly { get; set; }
        public DateTime CreateTime { get; set; }
    }

    public class KucoinPosition
    {
        public string Symbol { get; set; } = string.Empty;
        public PositionSide? PositionSide { get; set; }
        public FuturesMarginMode? MarginMode { get; set; }
        public bool IsOpen { get; set; }
        /// <summary>Contracts; negative for a short.</summary>
        public decimal CurrentQuantity { get; set; }
        public decimal AverageEntryPrice { get; set; }
        public decimal MarkPrice { get; set; }
        public decimal LiquidationPrice { get; set; }
        public decimal UnrealizedPnl { get; set; }
        public decimal RealizedPnl { get; set; }
        public decimal? Leverage { get; set; }
    }

    public class KucoinAccountOverview
    {
        public string Asset { get; set; } = string.Empty;
        public decimal AccountEquity { get; set; }
        public decimal AvailableBalance { get; set; }
        public decimal UnrealizedPnl { get; set; }
        public decimal MarginBalance { get; set; }
    }

    public class KucoinMarginMode
    {
        public string Symbol { get; set; } = string.Empty;
        public FuturesMarginMode MarginMode { get; set; }
    }

    public class KucoinLeverage
    {
        public string Symbol { get; set; } = string.Empty;
        public decimal Leverage { get; set; }
    }
}

namespace Kucoin.Net.Objects.Models.Futures.Socket
{
    public class KucoinStreamFuturesOrderUpdate
    {
        public string OrderId { get; set; } = string.Empty;
        public string Symbol { get; set; } = string.Empty;
        public OrderSide Side { get; set; }
        public OrderType OrderType { get; set; }
        public ExtendedOrderStatus Status { get; set; }
        public decimal? Price { get; set; }
        public decimal? MatchPrice { get; set; }
        public decimal Quantity { get; set; }
        public decimal QuantityFilled { get; set; }
        public FeeType? FeeType { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class KucoinStreamFuturesStopOrderUpdate
    {
        public string Id { get; set; } = string.Empty;
        public string Symbol { get; set; } = string.Empty;
        public StopOrderEvent Type { get; set; }
        public OrderSide OrderSide { get; set; }
        public OrderType OrderType { get; set; }
        public decimal? OrderPrice { get; set; }
        public decimal Quantity { get; set; }
        public StopCondition? Stop { get; set; }
        public decimal StopPrice { get; set; }
        public string? Error { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class KucoinPositionUpdate : Futures.KucoinPosition
    {
    }

    public class KucoinStreamFuturesMarkIndexPrice
    {
        public string Symbol { get; set; } = string.Empty;
        public decimal? MarkPrice { get; set; }
        public decimal? IndexPrice { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class KucoinStreamFuturesFundingRate
    {
        public string Symbol { get; set; } = string.Empty;
        public decimal FundingRate { get; set; }
    }

    /// <summary>A settled funding fee of a position (the stand-in exchange charges none).</summary>
    public class KucoinPositionFundingSettlementUpdate
    {
        public string Symbol { get; set; } = string.Empty;
        public decimal FundingFee { get; set; }
    }

    /// <summary>A changed risk limit of a position (the stand-in exchange has none).</summary>
    public class KucoinPositionRiskAdjustUpdate
    {
        public string Symbol { get; set; } = string.Empty;
        public int RiskLimitLevel { get; set; }
    }

    public class KucoinStreamTransactionStatisticsUpdate
    {
        public string Symbol { get; set; } = string.Empty;
        public decimal LastPrice { get; set; }
        public decimal Volume { get; set; }
        public decimal Turnover { get; set; }
        public decimal PriceChangePercentage { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class KucoinStreamFuturesMatch
    {
        public long Sequence { get; set; }
        public string Symbol { get; set; } = string.Empty;
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public OrderSide Side { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class KucoinStreamFuturesKline
    {
        public string Symbol { get; set; } = string.Empty;
        public DateTime OpenTime { get; set; }
        public decimal OpenPrice { get; set; }
        public decimal HighPrice { get; set; }
        public decimal LowPrice { get; set; }
        public decimal ClosePrice { get; set; }
        public decimal Volume { get; set; }
    }

    public class KucoinStreamFuturesBalanceUpdate
    {
        public string Asset { get; set; } = string.Empty;
        public decimal AvailableBalance { get; set; }
        public decimal HoldBalance { get; set; }
        public decimal CrossUnrealizedPnl { get; set; }
        public decimal IsolatedUnrealizedPnl { get; set; }
        public DateTime Timestamp { get; set; }
    }

    /// <summary>Margin held by open orders (the stand-in exchange holds none for futures orders).</summary>
    public class KucoinStreamOrderMarginUpdate
    {
        public string Asset { get; set; } = string.Empty;
        public decimal OrderMargin { get; set; }
    }

    /// <summary>The withdrawable amount of an asset (the stand-in exchange does not report it separately).</summary>
    public class KucoinStreamWithdrawableUpdate
    {
        public string Asset { get; set; } = string.Empty;
        public decimal WithdrawHold { get; set; }
    }

    /// <summary>The available balance of an asset alone (the stand-in exchange reports it in the balance update).</summary>
    public class KucoinStreamAvailableBalanceUpdate
    {
        public string Asset { get; set; } = string.Empty;
        public decimal AvailableBalance { get; set; }
    }
}
