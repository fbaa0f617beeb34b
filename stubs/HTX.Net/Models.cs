// Stand-in for HTX.Net (not served here): the HTX market data models the project reads, filled by the clients from the stand-in
// exchange.
using HTX.Net.Enums;

namespace HTX.Net.Objects.Models
{
    public class HTXSymbol
    {
        public string Name { get; set; } = string.Empty;
        public string BaseAsset { get; set; } = string.Empty;
        public string QuoteAsset { get; set; } = string.Empty;
        public int PricePrecision { get; set; }
        public int QuantityPrecision { get; set; }
        public SymbolStatus SymbolStatus { get; set; }
    }

    public class HTXKline
    {
        public DateTime OpenTime { get; set; }
        public decimal? OpenPrice { get; set; }
        public decimal? HighPrice { get; set; }
        public decimal? LowPrice { get; set; }
        public decimal? ClosePrice { get; set; }
        public decimal? Volume { get; set; }
        public decimal? QuoteVolume { get; set; }
        public int? TradeCount { get; set; }
    }

    public class HTXTradeDetails
    {
        public string Id { get; set; } = string.Empty;
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public OrderSide Side { get; set; }
        public DateTime Timestamp { get; set; }
    }

    /// <summary>The trades of one match on the spot market.</summary>
    public class HTXTrade
    {
        public long Id { get; set; }
        public DateTime Timestamp { get; set; }
        public HTXTradeDetails[] Details { get; set; } = [];
    }
}

namespace HTX.Net.Objects.Models.UsdtMarginSwap
{
    public class HTXContractInfo
    {
        public string Symbol { get; set; } = string.Empty;
        public string ContractCode { get; set; } = string.Empty;
        public decimal ContractSize { get; set; }
        public decimal PriceTick { get; set; }
        public ContractStatus Status { get; set; }
    }

    public class HTXSwapTrade
    {
        public long Id { get; set; }
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public OrderSide Direction { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class HTXSwapTradeUpdate
    {
        public long Id { get; set; }
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public OrderSide Side { get; set; }
        public DateTime Timestamp { get; set; }
    }

    /// <summary>The trades of one match on the USDT-margined swap market.</summary>
    public class HTXSwapTradesUpdate
    {
        public long Id { get; set; }
        public DateTime Timestamp { get; set; }
        public HTXSwapTradeUpdate[] Trades { get; set; } = [];
    }
}
