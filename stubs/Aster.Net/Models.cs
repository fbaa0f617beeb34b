// Stand-in for Aster.Net (not served here): the Aster models the project reads, filled by the clients from the stand-in exchange.
using Aster.Net.Enums;

namespace Aster.Net.Objects.Models
{
    public class AsterSymbolLotSizeFilter
    {
        public decimal MinQuantity { get; set; }
        public decimal MaxQuantity { get; set; }
        public decimal StepSize { get; set; }
    }

    public class AsterSymbolMinNotionalFilter
    {
        public decimal MinNotional { get; set; }
    }

    public class AsterSymbolPriceFilter
    {
        public decimal TickSize { get; set; }
    }

    public class AsterSpotSymbol
    {
        public string Name { get; set; } = string.Empty;
        public string BaseAsset { get; set; } = string.Empty;
        public string QuoteAsset { get; set; } = string.Empty;
        public SymbolStatus Status { get; set; }
        public int QuantityPrecision { get; set; }
        public int QuoteAssetPrecision { get; set; }
        public AsterSymbolLotSizeFilter? LotSizeFilter { get; set; }
        public AsterSymbolMinNotionalFilter? MinNotionalFilter { get; set; }
        public AsterSymbolPriceFilter? PriceFilter { get; set; }
    }

    public class AsterSymbol : AsterSpotSymbol
    {
        public ContractType ContractType { get; set; }
    }

    public class AsterSpotExchangeInfo
    {
        public AsterSpotSymbol[] Symbols { get; set; } = [];
    }

    public class AsterExchangeInfo
    {
        public AsterSymbol[] Symbols { get; set; } = [];
    }

    public class AsterPrice
    {
        public string Symbol { get; set; } = string.Empty;
        public decimal Price { get; set; }
    }

    public class AsterKline
    {
        public DateTime OpenTime { get; set; }
        public decimal OpenPrice { get; set; }
        public decimal HighPrice { get; set; }
        public decimal LowPrice { get; set; }
        public decimal ClosePrice { get; set; }
        public decimal Volume { get; set; }
        public decimal QuoteVolume { get; set; }
    }

    /// <summary>A kline stream update: the symbol and the current candle.</summary>
    public class AsterStreamKlineData
    {
        public string Symbol { get; set; } = string.Empty;
        public AsterKline Data { get; set; } = new();
    }

    public class AsterAggregatedTradeUpdate
    {
        public string Symbol { get; set; } = string.Empty;
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public DateTime TradeTime { get; set; }
        public bool BuyerIsMaker { get; set; }
    }

    public class AsterUserTrade
    {
        public string Symbol { get; set; } = string.Empty;
        public long OrderId { get; set; }
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public decimal Fee { get; set; }
        public string FeeAsset { get; set; } = string.Empty;
        public bool Buyer { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class AsterSpotBalance
    {
        public string Asset { get; set; } = string.Empty;
        public decimal Free { get; set; }
        public decimal Locked { get; set; }
    }

    public class AsterSpotAccountInfo
    {
        public AsterSpotBalance[] Balances { get; set; } = [];
    }

    public class AsterAccountAsset
    {
        public string Asset { get; set; } = string.Empty;
        public decimal WalletBalance { get; set; }
        public decimal AvailableBalance { get; set; }
        public decimal UnrealizedProfit { get; set; }
    }

    public class AsterPosition
    {
        public string Symbol { get; set; } = string.Empty;
        public decimal PositionAmount { get; set; }
        public decimal? AverageEntryPrice { get; set; }
        public decimal? LiquidationPrice { get; set; }
        public decimal? MarkPrice { get; set; }
        public decimal UnrealizedProfit { get; set; }
        public MarginType? MarginType { get; set; }
        public int Leverage { get; set; }
        public PositionSide PositionSide { get; set; }
    }

    public class AsterAccountInfo
    {
        public AsterAccountAsset[] Assets { get; set; } = [];
        public AsterPosition[] Positions { get; set; } = [];
    }

    public class AsterLeverage
    {
        public string Symbol { get; set; } = string.Empty;
        public int Leverage { get; set; }
    }

    public class AsterOrder
    {
        public long Id { get; set; }
        public string Symbol { get; set; } = string.Empty;
        public string? ClientOrderId { get; set; }
        public OrderSide Side { get; set; }
        public OrderType Type { get; set; }
        public OrderStatus Status { get; set; }
        public PositionSide PositionSide { get; set; }
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public decimal QuantityFilled { get; set; }
        public decimal? StopPrice { get; set; }
        public decimal? ActivatePrice { get; set; }
        public bool ReduceOnly { get; set; }
    }

    public class AsterSpotOrder
    {
        public long Id { get; set; }
        public string Symbol { get; set; } = string.Empty;
        public string? ClientOrderId { get; set; }
        public OrderSide Side { get; set; }
        public OrderType Type { get; set; }
        public OrderStatus Status { get; set; }
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public decimal QuantityFilled { get; set; }
        public decimal? StopPrice { get; set; }
    }

    // ---------------------------------------------------------------- user data stream

    /// <summary>An event on the user data stream (the listen key expired).</summary>
    public class AsterSocketEvent
    {
        public DateTime EventTime { get; set; }
    }

    public class AsterLeverageUpdateData
    {
        public string Symbol { get; set; } = string.Empty;
        public int Leverage { get; set; }
    }

    public class AsterConfigUpdate : AsterSocketEvent
    {
        public AsterLeverageUpdateData? LeverageUpdateData { get; set; }
    }

    public class AsterMarginUpdate : AsterSocketEvent
    {
    }

    public class AsterBalanceUpdate
    {
        public string Asset { get; set; } = string.Empty;
        public decimal WalletBalance { get; set; }
        public decimal CrossWalletBalance { get; set; }
    }

    public class AsterPositionUpdate
    {
        public string Symbol { get; set; } = string.Empty;
        public decimal Quantity { get; set; }
        public decimal EntryPrice { get; set; }
        public decimal BreakEvenPrice { get; set; }
        public decimal RealizedPnl { get; set; }
        public decimal UnrealizedPnl { get; set; }
        public MarginType MarginType { get; set; }
        public PositionSide PositionSide { get; set; }
    }

    public class AsterAccountUpdateData
    {
        public AccountUpdateReason Reason { get; set; }
        public AsterBalanceUpdate[] Balances { get; set; } = [];
        public AsterPositionUpdate[] Positions { get; set; } = [];
    }

    public class AsterAccountUpdate : AsterSocketEvent
    {
        public AsterAccountUpdateData UpdateData { get; set; } = new();
    }

    public class AsterOrderUpdateData
    {
        public string Symbol { get; set; } = string.Empty;
        public long OrderId { get; set; }
        public OrderSide Side { get; set; }
        public OrderType Type { get; set; }
        public OrderStatus Status { get; set; }
        public ExecutionType ExecutionType { get; set; }
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public decimal StopPrice { get; set; }
        public decimal AveragePrice { get; set; }
        public decimal AccumulatedQuantityOfFilledTrades { get; set; }
        public decimal Fee { get; set; }
        public bool IsReduce { get; set; }
        public DateTime UpdateTime { get; set; }
    }

    public class AsterOrderUpdate : AsterSocketEvent
    {
        public AsterOrderUpdateData UpdateData { get; set; } = new();
    }

    public class AsterSpotAccountUpdate : AsterSocketEvent
    {
        public AsterSpotBalance[] Balances { get; set; } = [];
    }

    public class AsterSpotOrderUpdate : AsterSocketEvent
    {
        public long Id { get; set; }
        public string Symbol { get; set; } = string.Empty;
        public OrderSide Side { get; set; }
        public OrderType Type { get; set; }
        public OrderStatus Status { get; set; }
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public decimal QuantityFilled { get; set; }
        public decimal StopPrice { get; set; }
        public decimal LastPriceFilled { get; set; }
        public decimal Fee { get; set; }
        public string? FeeAsset { get; set; }
        public DateTime UpdateTime { get; set; }
    }
}
