// Stand-in exchange (part of the CryptoExchange.Net stand-in; no exchange can be reached from here): the plain records a stand-in
// market holds and hands to the exchange stand-ins, which map them onto their own library's models.
using CryptoExchange.Net.Interfaces;

namespace CryptoExchange.Net.StandIn
{
    public enum StandInSide
    {
        Buy,
        Sell
    }

    public enum StandInOrderType
    {
        Market,
        Limit,
        /// <summary>Market order once the last price crosses StopPrice against the position (buy: at or above, sell: at or below).</summary>
        StopMarket,
        /// <summary>Limit order once the last price crosses StopPrice like StopMarket.</summary>
        StopLimit,
        /// <summary>Market order once the last price reaches StopPrice in the order's favour (buy: at or below, sell: at or above).</summary>
        TakeProfitMarket,
        /// <summary>Limit order once the last price reaches StopPrice like TakeProfitMarket.</summary>
        TakeProfitLimit,
        /// <summary>Market order once the price moved back CallbackRate percent from its best since ActivationPrice was reached.</summary>
        TrailingStopMarket
    }

    public enum StandInOrderStatus
    {
        New,
        PartiallyFilled,
        Filled,
        Canceled,
        Rejected,
        Expired
    }

    public enum StandInTimeInForce
    {
        GoodTillCanceled,
        ImmediateOrCancel,
        FillOrKill,
        PostOnly
    }

    /// <summary>An instrument fed into a market. Only Symbol is needed; the rest defaults to "no limit".</summary>
    public sealed class StandInInstrument
    {
        public required string Symbol { get; init; }
        public string BaseAsset { get; init; } = string.Empty;
        public string QuoteAsset { get; init; } = string.Empty;
        public decimal TickSize { get; init; }
        public decimal StepSize { get; init; }
        public decimal MinQuantity { get; init; }
        public decimal MaxQuantity { get; init; }
        public decimal MinNotional { get; init; }
        public decimal ContractSize { get; init; } = 1m;
        public int MaxLeverage { get; init; }
        public bool Trading { get; init; } = true;
        public DateTime? ListedTime { get; init; }
        public DateTime? DeliveryTime { get; init; }
        public int PricePrecision => Precision(TickSize);
        public int QuantityPrecision => Precision(StepSize);

        private static int Precision(decimal step) => step <= 0 ? 8 : (decimal.GetBits(step / 1.0000000000000000000000000000m)[3] >> 16) & 0xFF;
    }

    public sealed class StandInBookLevel : ISymbolOrderBookEntry
    {
        public StandInBookLevel(decimal price, decimal quantity)
        {
            Price = price;
            Quantity = quantity;
        }

        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
    }

    /// <summary>The book of one symbol as it stands: bids best (highest) first, asks best (lowest) first.</summary>
    public sealed record StandInBook(string Symbol, long Sequence, IReadOnlyList<StandInBookLevel> Bids, IReadOnlyList<StandInBookLevel> Asks, DateTime Time);

    public sealed record StandInTrade(long Id, string Symbol, decimal Price, decimal Quantity, StandInSide TakerSide, DateTime Time);

    /// <summary>A candle built from the fed trades.</summary>
    public sealed record StandInKline(string Symbol, TimeSpan Interval, DateTime OpenTime, decimal OpenPrice, decimal HighPrice, decimal LowPrice,
        decimal ClosePrice, decimal Volume, decimal QuoteVolume, int TradeCount)
    {
        public DateTime CloseTime => OpenTime + Interval - TimeSpan.FromMilliseconds(1);
        public bool Final => DateTime.UtcNow >= OpenTime + Interval;
    }

    /// <summary>24 hour statistics of a symbol from its trades (or just the last price when only that was fed).</summary>
    public sealed record StandInTicker(string Symbol, decimal LastPrice, decimal OpenPrice, decimal HighPrice, decimal LowPrice, decimal Volume,
        decimal QuoteVolume, int TradeCount, StandInBookLevel? BestBid, StandInBookLevel? BestAsk, DateTime Time)
    {
        public decimal PriceChange => LastPrice - OpenPrice;
        public decimal PriceChangePercent => OpenPrice == 0 ? 0 : Math.Round((LastPrice - OpenPrice) / OpenPrice * 100m, 4);
    }

    public sealed class StandInOrder
    {
        public long Id { get; init; }
        public string? ClientOrderId { get; init; }
        public required string Symbol { get; init; }
        public StandInSide Side { get; init; }
        public StandInOrderType Type { get; init; }
        public StandInTimeInForce TimeInForce { get; init; }
        /// <summary>The library's own name of the order type (e.g. "StopLossLimit"), so a stand-in can answer with the type it was given.</summary>
        public string? Kind { get; init; }
        /// <summary>Kept apart from plain orders until triggered (algo / plan / conditional / trigger orders).</summary>
        public bool Algo { get; init; }
        public decimal Quantity { get; set; }
        public decimal? Price { get; init; }
        public decimal? StopPrice { get; init; }
        public decimal? ActivationPrice { get; init; }
        public decimal? CallbackRate { get; init; }
        public bool ReduceOnly { get; init; }
        public bool ClosePosition { get; init; }
        public string? PositionSide { get; init; }
        public StandInOrderStatus Status { get; set; }
        public decimal QuantityFilled { get; set; }
        public decimal QuoteQuantityFilled { get; set; }
        public decimal AveragePrice => QuantityFilled == 0 ? 0 : QuoteQuantityFilled / QuantityFilled;
        public bool Triggered { get; set; }
        public decimal? TrailingBest { get; set; }
        public DateTime CreateTime { get; init; }
        public DateTime UpdateTime { get; set; }
        public string? RejectReason { get; set; }
        /// <summary>Last fill of this order (set when the update is a fill).</summary>
        public StandInFill? LastFill { get; set; }
        public bool IsOpen => Status is StandInOrderStatus.New or StandInOrderStatus.PartiallyFilled;

        public StandInOrder Copy() => (StandInOrder)MemberwiseClone();
    }

    public sealed record StandInFill(long Id, long OrderId, string? ClientOrderId, string Symbol, StandInSide Side, decimal Price, decimal Quantity,
        decimal Fee, string FeeAsset, decimal RealizedPnl, string? PositionSide, DateTime Time);

    public sealed class StandInPosition
    {
        public required string Symbol { get; init; }
        /// <summary>Null in one-way mode; the hedge side otherwise.</summary>
        public string? PositionSide { get; init; }
        /// <summary>Signed: long positive, short negative.</summary>
        public decimal Quantity { get; set; }
        public decimal EntryPrice { get; set; }
        public decimal MarkPrice { get; set; }
        public decimal RealizedPnl { get; set; }
        public int Leverage { get; set; }
        public string MarginAsset { get; init; } = string.Empty;
        public DateTime UpdateTime { get; set; }
        public decimal UnrealizedPnl => (MarkPrice - EntryPrice) * Quantity;

        public StandInPosition Copy() => (StandInPosition)MemberwiseClone();
    }

    public sealed record StandInLeverage(string Symbol, int Leverage);

    /// <summary>The funding rate a caller fed for a symbol and the time it is next charged.</summary>
    public sealed record StandInFunding(string Symbol, decimal Rate, DateTime NextFundingTime);

    /// <summary>Open interest of a symbol (the size of the open positions) and its quote value at <see cref="Time"/>.</summary>
    public sealed record StandInOpenInterest(string Symbol, decimal OpenInterest, decimal Value, DateTime Time);

    public sealed record StandInBalance(string Asset, decimal Total, decimal Available, DateTime UpdateTime);
}
