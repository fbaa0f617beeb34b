// Stand-in for Binance.Net (not served here): Binance USD-M futures models with the members the project reads, filled from the
// stand-in exchange.
using Binance.Net.Enums;
using Binance.Net.Objects.Models.Spot;

namespace Binance.Net.Objects.Models.Futures
{
    public class BinanceFuturesUsdtExchangeInfo
    {
        public DateTime ServerTime { get; set; }
        public BinanceFuturesUsdtSymbol[] Symbols { get; set; } = [];
    }

    public class BinanceFuturesUsdtSymbol
    {
        public string Name { get; set; } = string.Empty;
        public string Pair { get; set; } = string.Empty;
        public ContractType ContractType { get; set; }
        public DateTime? DeliveryDate { get; set; }
        public DateTime? ListingDate { get; set; }
        public SymbolStatus Status { get; set; }
        public string BaseAsset { get; set; } = string.Empty;
        public string QuoteAsset { get; set; } = string.Empty;
        public string MarginAsset { get; set; } = string.Empty;
        public int PricePrecision { get; set; }
        public int QuantityPrecision { get; set; }
        public int BaseAssetPrecision { get; set; }
        public BinanceSymbolPriceFilter? PriceFilter { get; set; }
        public BinanceSymbolLotSizeFilter? LotSizeFilter { get; set; }
        public BinanceSymbolMarketLotSizeFilter? MarketLotSizeFilter { get; set; }
        public BinanceSymbolMinNotionalFilter? MinNotionalFilter { get; set; }
    }

    public class BinanceFuturesMarkPrice
    {
        public string Symbol { get; set; } = string.Empty;
        public decimal MarkPrice { get; set; }
        public decimal IndexPrice { get; set; }
        public decimal? FundingRate { get; set; }
        public DateTime NextFundingTime { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class BinanceFuturesOpenInterest
    {
        public string Symbol { get; set; } = string.Empty;
        public decimal OpenInterest { get; set; }
        public DateTime? Timestamp { get; set; }
    }

    public class BinanceFuturesOpenInterestHistory
    {
        public string Symbol { get; set; } = string.Empty;
        public decimal SumOpenInterest { get; set; }
        public decimal SumOpenInterestValue { get; set; }
        public decimal? CirculatingSupply { get; set; }
        public DateTime? Timestamp { get; set; }
    }

    public class BinanceFuturesAccountInfoV3
    {
        public decimal TotalWalletBalance { get; set; }
        public decimal TotalUnrealizedProfit { get; set; }
        public decimal AvailableBalance { get; set; }
        public BinanceFuturesAccountAsset[] Assets { get; set; } = [];
        public BinancePositionDetailsUsdt[] Positions { get; set; } = [];
    }

    public class BinanceFuturesAccountAsset
    {
        public string Asset { get; set; } = string.Empty;
        public decimal WalletBalance { get; set; }
        public decimal UnrealizedProfit { get; set; }
        public decimal AvailableBalance { get; set; }
        public decimal MarginBalance { get; set; }
    }

    public class BinanceFuturesAccountConfiguration
    {
        public bool CanTrade { get; set; }
        public bool MultiAssetsMargin { get; set; }
        public DateTime UpdateTime { get; set; }
    }

    public class BinanceSymbolConfiguration
    {
        public string Symbol { get; set; } = string.Empty;
        public FuturesMarginType MarginType { get; set; }
        public int Leverage { get; set; }
    }

    public class BinancePositionDetailsUsdt
    {
        public string Symbol { get; set; } = string.Empty;
        public PositionSide PositionSide { get; set; }
        public decimal Quantity { get; set; }
        public decimal EntryPrice { get; set; }
        public decimal MarkPrice { get; set; }
        public decimal UnrealizedPnl { get; set; }
        public decimal LiquidationPrice { get; set; }
        public int Leverage { get; set; }
        public FuturesMarginType MarginType { get; set; }
        public DateTime UpdateTime { get; set; }
    }

    public class BinanceFuturesSymbolBracket
    {
        public string Symbol { get; set; } = string.Empty;
        public BinanceFuturesBracket[] Brackets { get; set; } = [];
    }

    public class BinanceFuturesBracket
    {
        public int Bracket { get; set; }
        public int InitialLeverage { get; set; }
    }

    public class BinanceFuturesInitialLeverageChangeResult
    {
        public string Symbol { get; set; } = string.Empty;
        public int Leverage { get; set; }
    }

    public class BinanceUsdFuturesOrder
    {
        public long Id { get; set; }
        public string Symbol { get; set; } = string.Empty;
        public string ClientOrderId { get; set; } = string.Empty;
        public decimal Price { get; set; }
        public decimal AveragePrice { get; set; }
        public decimal Quantity { get; set; }
        public decimal QuantityFilled { get; set; }
        public decimal? StopPrice { get; set; }
        public decimal? ActivatePrice { get; set; }
        public decimal? CallbackRate { get; set; }
        public bool ReduceOnly { get; set; }
        public bool ClosePosition { get; set; }
        public OrderSide Side { get; set; }
        public PositionSide PositionSide { get; set; }
        public OrderStatus Status { get; set; }
        public FuturesOrderType Type { get; set; }
        public TimeInForce TimeInForce { get; set; }
        public WorkingType WorkingType { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime UpdateTime { get; set; }
    }

    /// <summary>A conditional (algo) order: it waits for its trigger price.</summary>
    public class BinanceFuturesConditionalOrder
    {
        public long Id { get; set; }
        public string Symbol { get; set; } = string.Empty;
        public string? ClientOrderId { get; set; }
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public decimal? TriggerPrice { get; set; }
        public decimal? ActivatePrice { get; set; }
        public decimal? CallbackRate { get; set; }
        public bool ReduceOnly { get; set; }
        public bool ClosePosition { get; set; }
        public OrderSide Side { get; set; }
        public PositionSide PositionSide { get; set; }
        public AlgoOrderStatus Status { get; set; }
        public FuturesOrderType Type { get; set; }
        public TimeInForce TimeInForce { get; set; }
        public WorkingType WorkingType { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime UpdateTime { get; set; }
    }

    /// <summary>Deposit and withdraw details of a futures asset.</summary>
    public class BinanceFuturesAsset
    {
        public string Asset { get; set; } = string.Empty;
        public decimal? MinWithdrawAmount { get; set; }
        public decimal? WithdrawFee { get; set; }
    }
}

namespace Binance.Net.Objects.Models.Futures.Socket
{
    public class BinanceFuturesUsdtStreamMarkPrice
    {
        public DateTime EventTime { get; set; }
        public string Symbol { get; set; } = string.Empty;
        public decimal MarkPrice { get; set; }
        public decimal IndexPrice { get; set; }
        public decimal? FundingRate { get; set; }
        public DateTime NextFundingTime { get; set; }
    }

    public class BinanceFuturesStreamSymbolUpdate
    {
        public DateTime EventTime { get; set; }
        public string Symbol { get; set; } = string.Empty;
        public SymbolStatus Status { get; set; }
    }

    public class BinanceFuturesStreamAccountUpdate
    {
        public DateTime EventTime { get; set; }
        public DateTime TransactionTime { get; set; }
        public BinanceFuturesStreamAccountUpdateData UpdateData { get; set; } = new();
    }

    public class BinanceFuturesStreamAccountUpdateData
    {
        public AccountUpdateReason Reason { get; set; }
        public BinanceFuturesStreamBalance[] Balances { get; set; } = [];
        public BinanceFuturesStreamPosition[] Positions { get; set; } = [];
    }

    public class BinanceFuturesStreamBalance
    {
        public string Asset { get; set; } = string.Empty;
        public decimal WalletBalance { get; set; }
        public decimal CrossWalletBalance { get; set; }
        public decimal BalanceChange { get; set; }
    }

    public class BinanceFuturesStreamPosition
    {
        public string Symbol { get; set; } = string.Empty;
        public decimal Quantity { get; set; }
        public decimal EntryPrice { get; set; }
        public decimal BreakEvenPrice { get; set; }
        public decimal RealizedPnl { get; set; }
        public decimal UnrealizedPnl { get; set; }
        public FuturesMarginType MarginType { get; set; }
        public PositionSide PositionSide { get; set; }
    }

    public class BinanceFuturesStreamConfigUpdate
    {
        public DateTime EventTime { get; set; }
        public BinanceFuturesStreamLeverageUpdateData LeverageUpdateData { get; set; } = new();
    }

    public class BinanceFuturesStreamLeverageUpdateData
    {
        public string? Symbol { get; set; }
        public int Leverage { get; set; }
    }

    /// <summary>
    /// This class holds only the event time, while Binance.Net's margin-call event also lists the
    /// affected positions.
    /// </summary>
    public class BinanceFuturesStreamMarginUpdate
    {
        public DateTime EventTime { get; set; }
    }

    public class BinanceFuturesStreamOrderUpdate
    {
        public DateTime EventTime { get; set; }
        public DateTime TransactionTime { get; set; }
        public BinanceFuturesStreamOrderUpdateData UpdateData { get; set; } = new();
    }

    public class BinanceFuturesStreamOrderUpdateData
    {
        public string Symbol { get; set; } = string.Empty;
        public string ClientOrderId { get; set; } = string.Empty;
        public long OrderId { get; set; }
        public OrderSide Side { get; set; }
        public FuturesOrderType Type { get; set; }
        public TimeInForce TimeInForce { get; set; }
        public decimal Quantity { get; set; }
        public decimal Price { get; set; }
        public decimal AveragePrice { get; set; }
        public decimal StopPrice { get; set; }
        public ExecutionType ExecutionType { get; set; }
        public OrderStatus Status { get; set; }
        public decimal QuantityOfLastFilledTrade { get; set; }
        public decimal AccumulatedQuantityOfFilledTrades { get; set; }
        public decimal PriceLastFilledTrade { get; set; }
        public decimal Fee { get; set; }
        public string? FeeAsset { get; set; }
        public DateTime UpdateTime { get; set; }
        public bool IsReduce { get; set; }
        public PositionSide PositionSide { get; set; }
        public decimal RealizedProfit { get; set; }
    }

    public class BinanceAlgoOrderUpdate
    {
        public DateTime EventTime { get; set; }
        public BinanceAlgoOrderUpdateOrder Order { get; set; } = new();
    }

    public class BinanceAlgoOrderUpdateOrder
    {
        public long Id { get; set; }
        public string Symbol { get; set; } = string.Empty;
        public string? ClientOrderId { get; set; }
        public OrderSide Side { get; set; }
        public FuturesOrderType Type { get; set; }
        public AlgoOrderStatus Status { get; set; }
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public decimal? TriggerPrice { get; set; }
        public bool ReduceOnly { get; set; }
        public PositionSide PositionSide { get; set; }
    }
}
