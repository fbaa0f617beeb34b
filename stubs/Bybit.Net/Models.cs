// Stand-in for Bybit.Net (not served here): the Bybit V5 models the project reads. The stand-in clients fill them from the
// stand-in exchange; a value the stand-in exchange does not keep stays null.
using Bybit.Net.Enums;

namespace Bybit.Net.Objects.Models.V5
{
    /// <summary>A page of results.</summary>
    public class BybitResponse<T>
    {
        public Category? Category { get; set; }
        public T[] List { get; set; } = [];
        public string? NextPageCursor { get; set; }
    }

    public class BybitPriceFilter
    {
        public decimal TickSize { get; set; }
    }

    public class BybitSpotLotSizeFilter
    {
        public decimal BasePrecision { get; set; }
        public decimal QuotePrecision { get; set; }
        public decimal MinOrderQuantity { get; set; }
        public decimal MaxOrderQuantity { get; set; }
        public decimal MinOrderValue { get; set; }
    }

    public class BybitLotSizeFilter
    {
        public decimal QuantityStep { get; set; }
        public decimal MinOrderQuantity { get; set; }
        public decimal MaxOrderQuantity { get; set; }
        public decimal MinNotionalValue { get; set; }
    }

    public class BybitLeverageFilter
    {
        public decimal MinLeverage { get; set; }
        public decimal MaxLeverage { get; set; }
    }

    public class BybitSpotSymbol
    {
        public string Name { get; set; } = string.Empty;
        public string BaseAsset { get; set; } = string.Empty;
        public string QuoteAsset { get; set; } = string.Empty;
        public SymbolStatus Status { get; set; }
        public BybitSpotLotSizeFilter? LotSizeFilter { get; set; }
        public BybitPriceFilter? PriceFilter { get; set; }
    }

    public class BybitLinearInverseSymbol
    {
        public string Name { get; set; } = string.Empty;
        public string BaseAsset { get; set; } = string.Empty;
        public string QuoteAsset { get; set; } = string.Empty;
        public SymbolStatus Status { get; set; }
        public ContractTypeV5 ContractType { get; set; }
        public BybitLotSizeFilter? LotSizeFilter { get; set; }
        public BybitPriceFilter? PriceFilter { get; set; }
        public BybitLeverageFilter? LeverageFilter { get; set; }
    }

    public class BybitSpotTicker
    {
        public string Symbol { get; set; } = string.Empty;
        public decimal LastPrice { get; set; }
        public decimal HighPrice24h { get; set; }
        public decimal LowPrice24h { get; set; }
        public decimal Volume24h { get; set; }
        public decimal Turnover24h { get; set; }
        public decimal PriceChangePercentag24h { get; set; }
    }

    public class BybitLinearInverseTicker
    {
        public string Symbol { get; set; } = string.Empty;
        public decimal LastPrice { get; set; }
        public decimal MarkPrice { get; set; }
        public decimal? IndexPrice { get; set; }
        public decimal? FundingRate { get; set; }
        public DateTime? NextFundingTime { get; set; }
        public decimal Volume24h { get; set; }
        public decimal Turnover24h { get; set; }
        public decimal PriceChangePercentage24h { get; set; }
    }

    public class BybitSpotTickerUpdate
    {
        public string Symbol { get; set; } = string.Empty;
        public decimal LastPrice { get; set; }
        public decimal Volume24h { get; set; }
        public decimal PricePercentage24h { get; set; }
    }

    public class BybitLinearTickerUpdate
    {
        public string Symbol { get; set; } = string.Empty;
        public decimal? LastPrice { get; set; }
        public decimal? MarkPrice { get; set; }
        public decimal? IndexPrice { get; set; }
        public decimal? Volume24h { get; set; }
        public decimal? PricePercentage24h { get; set; }
    }

    public class BybitKline
    {
        public DateTime StartTime { get; set; }
        public decimal OpenPrice { get; set; }
        public decimal HighPrice { get; set; }
        public decimal LowPrice { get; set; }
        public decimal ClosePrice { get; set; }
        public decimal Volume { get; set; }
        public decimal QuoteVolume { get; set; }
    }

    public class BybitKlineUpdate
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public decimal OpenPrice { get; set; }
        public decimal HighPrice { get; set; }
        public decimal LowPrice { get; set; }
        public decimal ClosePrice { get; set; }
        public decimal Volume { get; set; }
        public decimal QuoteVolume { get; set; }
        public bool Confirm { get; set; }
    }

    public class BybitTrade
    {
        public string TradeId { get; set; } = string.Empty;
        public string Symbol { get; set; } = string.Empty;
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public OrderSide Side { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class BybitOpenInterest
    {
        public decimal OpenInterest { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class BybitOrderId
    {
        public string OrderId { get; set; } = string.Empty;
        public string? ClientOrderId { get; set; }
    }

    public class BybitCancelOrderRequest
    {
        public string Symbol { get; set; } = string.Empty;
        public string? OrderId { get; set; }
        public string? ClientOrderId { get; set; }
    }

    public class BybitOrder
    {
        public string OrderId { get; set; } = string.Empty;
        public string? ClientOrderId { get; set; }
        public string Symbol { get; set; } = string.Empty;
        public OrderSide Side { get; set; }
        public OrderType? OrderType { get; set; }
        public OrderStatus Status { get; set; }
        public StopOrderType? StopOrderType { get; set; }
        public decimal? Price { get; set; }
        public decimal Quantity { get; set; }
        public decimal? QuantityFilled { get; set; }
        public decimal? AveragePrice { get; set; }
        public decimal? TriggerPrice { get; set; }
        public decimal? LastPriceOnCreated { get; set; }
        public bool? ReduceOnly { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime UpdateTime { get; set; }
    }

    public class BybitOrderUpdate : BybitOrder
    {
        public Category Category { get; set; }
        public decimal? ExecutedFee { get; set; }
        public string? FeeAsset { get; set; }
    }

    public class BybitPosition
    {
        public Category Category { get; set; }
        public string Symbol { get; set; } = string.Empty;
        public PositionIdx PositionIdx { get; set; }
        public PositionSide? Side { get; set; }
        public decimal Quantity { get; set; }
        public decimal? AveragePrice { get; set; }
        public decimal? MarkPrice { get; set; }
        public decimal? LiquidationPrice { get; set; }
        public decimal? UnrealizedPnl { get; set; }
        public decimal? RealizedPnl { get; set; }
        public decimal? Leverage { get; set; }
        public TradeMode TradeMode { get; set; }
        public DateTime? UpdateTime { get; set; }
    }

    public class BybitPositionUpdate : BybitPosition
    {
    }

    public class BybitBalance
    {
        public AccountType AccountType { get; set; }
        public decimal? TotalEquity { get; set; }
        public BybitAssetBalance[] Assets { get; set; } = [];
    }

    public class BybitAssetBalance
    {
        public string Asset { get; set; } = string.Empty;
        public decimal? Equity { get; set; }
        public decimal? UsdValue { get; set; }
        public decimal? WalletBalance { get; set; }
        public decimal? AvailableToWithdraw { get; set; }
        public decimal? Locked { get; set; }
        public decimal? UnrealizedPnl { get; set; }
        public decimal? RealizedPnl { get; set; }
        public decimal? TotalOrderInitialMargin { get; set; }
        public decimal? TotalPositionInitialMargin { get; set; }
        public decimal? TotalPositionMaintenanceMargin { get; set; }
    }

    public class BybitUserTrade
    {
        public string Symbol { get; set; } = string.Empty;
        public string TradeId { get; set; } = string.Empty;
        public string OrderId { get; set; } = string.Empty;
        public string? ClientOrderId { get; set; }
        public OrderSide Side { get; set; }
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public decimal? QuantityRemaining { get; set; }
        public decimal? Fee { get; set; }
        public string? FeeAsset { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class BybitApiKeyInfo
    {
        public string ApiKey { get; set; } = string.Empty;
        public bool ReadOnly { get; set; }
    }
}
