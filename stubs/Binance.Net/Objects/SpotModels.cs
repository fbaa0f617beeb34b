// Stand-in for Binance.Net (not served here): Binance spot models with the members the project reads, filled from the stand-in exchange.
using Binance.Net.Enums;
using Binance.Net.Interfaces;

namespace Binance.Net.Objects.Models
{
    /// <summary>A user-stream event that carries nothing but its time (listen key expired, list/lock updates).</summary>
    public class BinanceStreamEvent
    {
        public DateTime EventTime { get; set; }
    }
}

namespace Binance.Net.Objects.Models.Spot
{
    public class BinanceExchangeInfo
    {
        public DateTime ServerTime { get; set; }
        public BinanceSymbol[] Symbols { get; set; } = [];
    }

    public class BinanceSymbol
    {
        public string Name { get; set; } = string.Empty;
        public SymbolStatus Status { get; set; }
        public string BaseAsset { get; set; } = string.Empty;
        public int BaseAssetPrecision { get; set; }
        public string QuoteAsset { get; set; } = string.Empty;
        public BinanceSymbolPriceFilter? PriceFilter { get; set; }
        public BinanceSymbolLotSizeFilter? LotSizeFilter { get; set; }
        public BinanceSymbolMarketLotSizeFilter? MarketLotSizeFilter { get; set; }
        public BinanceSymbolMinNotionalFilter? MinNotionalFilter { get; set; }
    }

    public class BinanceSymbolPriceFilter
    {
        public decimal TickSize { get; set; }
    }

    public class BinanceSymbolLotSizeFilter
    {
        public decimal MinQuantity { get; set; }
        public decimal MaxQuantity { get; set; }
        public decimal StepSize { get; set; }
    }

    public class BinanceSymbolMarketLotSizeFilter
    {
        public decimal MinQuantity { get; set; }
        public decimal MaxQuantity { get; set; }
        public decimal StepSize { get; set; }
    }

    public class BinanceSymbolMinNotionalFilter
    {
        public decimal MinNotional { get; set; }
    }

    public class BinancePrice
    {
        public string Symbol { get; set; } = string.Empty;
        public decimal Price { get; set; }
        public DateTime? Timestamp { get; set; }
    }

    /// <summary>24 hour statistics of a symbol (spot and futures tickers).</summary>
    public class Binance24HPrice : IBinanceTick, IBinance24HPrice
    {
        public string Symbol { get; set; } = string.Empty;
        public decimal LastPrice { get; set; }
        public decimal OpenPrice { get; set; }
        public decimal HighPrice { get; set; }
        public decimal LowPrice { get; set; }
        public decimal PriceChange { get; set; }
        public decimal PriceChangePercent { get; set; }
        public decimal Volume { get; set; }
        public decimal QuoteVolume { get; set; }
        public decimal BestBidPrice { get; set; }
        public decimal BestAskPrice { get; set; }
        public DateTime CloseTime { get; set; }
    }

    public class BinanceKline
    {
        public DateTime OpenTime { get; set; }
        public decimal OpenPrice { get; set; }
        public decimal HighPrice { get; set; }
        public decimal LowPrice { get; set; }
        public decimal ClosePrice { get; set; }
        public decimal Volume { get; set; }
        public DateTime CloseTime { get; set; }
        public decimal QuoteVolume { get; set; }
        public int TradeCount { get; set; }
    }

    public class BinanceAggregatedTrade
    {
        public long Id { get; set; }
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public DateTime TradeTime { get; set; }
        public bool BuyerIsMaker { get; set; }
    }

    public class BinanceAccountInfo
    {
        public bool CanTrade { get; set; }
        public DateTime UpdateTime { get; set; }
        public BinanceBalance[] Balances { get; set; } = [];
    }

    public class BinanceBalance
    {
        public string Asset { get; set; } = string.Empty;
        public decimal Available { get; set; }
        public decimal Locked { get; set; }
        public decimal Free => Available;
        public decimal Total => Available + Locked;
    }

    public class BinanceAccountStatus
    {
        public string? Data { get; set; }
    }

    public class BinanceOrderBase
    {
        public long Id { get; set; }
        public string Symbol { get; set; } = string.Empty;
        public string ClientOrderId { get; set; } = string.Empty;
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public decimal QuantityFilled { get; set; }
        public decimal QuoteQuantityFilled { get; set; }
        public decimal? StopPrice { get; set; }
        public OrderStatus Status { get; set; }
        public TimeInForce TimeInForce { get; set; }
        public SpotOrderType Type { get; set; }
        public OrderSide Side { get; set; }
        public DateTime CreateTime { get; set; }
    }

    public class BinanceOrder : BinanceOrderBase
    {
        public DateTime? UpdateTime { get; set; }
        public bool IsWorking { get; set; }
    }

    public class BinancePlacedOrder : BinanceOrderBase
    {
        public DateTime? WorkingTime { get; set; }
    }

    /// <summary>A fill of the account.</summary>
    public class BinanceTrade
    {
        public long Id { get; set; }
        public long OrderId { get; set; }
        public string Symbol { get; set; } = string.Empty;
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public decimal QuoteQuantity { get; set; }
        public decimal Fee { get; set; }
        public string FeeAsset { get; set; } = string.Empty;
        public DateTime Timestamp { get; set; }
        public bool IsBuyer { get; set; }
        public bool IsMaker { get; set; }
    }

    /// <summary>Deposit and withdraw details of an asset.</summary>
    public class BinanceAssetDetails
    {
        public decimal? MinWithdrawAmount { get; set; }
        public decimal? WithdrawFee { get; set; }
        public bool DepositStatus { get; set; }
    }
}

namespace Binance.Net.Objects.Models.Spot.Socket
{
    public class BinanceStreamAggregatedTrade
    {
        public DateTime EventTime { get; set; }
        public string Symbol { get; set; } = string.Empty;
        public long Id { get; set; }
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public DateTime TradeTime { get; set; }
        public bool BuyerIsMaker { get; set; }
    }

    public class BinanceStreamKlineData
    {
        public DateTime EventTime { get; set; }
        public string Symbol { get; set; } = string.Empty;
        public BinanceStreamKline Data { get; set; } = new();
    }

    public class BinanceStreamKline
    {
        public KlineInterval Interval { get; set; }
        public DateTime OpenTime { get; set; }
        public DateTime CloseTime { get; set; }
        public decimal OpenPrice { get; set; }
        public decimal HighPrice { get; set; }
        public decimal LowPrice { get; set; }
        public decimal ClosePrice { get; set; }
        public decimal Volume { get; set; }
        public decimal QuoteVolume { get; set; }
        public int TradeCount { get; set; }
        public bool Final { get; set; }
    }

    public class BinanceStreamOrderUpdate
    {
        public DateTime EventTime { get; set; }
        public string Symbol { get; set; } = string.Empty;
        public string ClientOrderId { get; set; } = string.Empty;
        public long Id { get; set; }
        public OrderSide Side { get; set; }
        public SpotOrderType Type { get; set; }
        public OrderStatus Status { get; set; }
        public ExecutionType ExecutionType { get; set; }
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public decimal StopPrice { get; set; }
        public decimal QuantityFilled { get; set; }
        public decimal QuoteQuantityFilled { get; set; }
        public decimal LastPriceFilled { get; set; }
        public decimal LastQuantityFilled { get; set; }
        public decimal Fee { get; set; }
        public string? FeeAsset { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime UpdateTime { get; set; }
    }

    /// <summary>The balances that changed (account position update).</summary>
    public class BinanceStreamPositionsUpdate
    {
        public DateTime EventTime { get; set; }
        public DateTime LastUpdateTime { get; set; }
        public BinanceStreamBalance[] Balances { get; set; } = [];
    }

    public class BinanceStreamBalance
    {
        public string Asset { get; set; } = string.Empty;
        public decimal Available { get; set; }
        public decimal Locked { get; set; }
        public decimal Total => Available + Locked;
    }

    /// <summary>A balance moved in or out of the account (not by a trade).</summary>
    public class BinanceStreamBalanceUpdate
    {
        public DateTime EventTime { get; set; }
        public string Asset { get; set; } = string.Empty;
        public decimal BalanceDelta { get; set; }
        public DateTime ClearTime { get; set; }
    }
}

namespace Binance.Net.Objects.Models.Spot.UserStream
{
    // BinanceTradeSubService.OrderCommands imports this namespace but uses no type of it; an import needs the namespace to exist.
    internal static class NamespaceAnchor
    {
    }
}
