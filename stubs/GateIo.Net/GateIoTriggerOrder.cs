// Stand-in for GateIo.Net (not served here): the spot price-trigger order as the project reads it (TradeMapper's Gate spot
// trigger mapping, the Gate trade sub-service's open-order grouping). A plain model; nothing in the stand-in fills it yet.
using GateIo.Net.Enums;

namespace GateIo.Net.Objects.Models
{
    public class GateIoTriggerOrder
    {
        public long Id { get; set; }
        public string Symbol { get; set; } = string.Empty;
        /// <summary>Null when the exchange sent no status.</summary>
        public TriggerOrderStatus? Status { get; set; }
        /// <summary>The order placed once triggered; null or 0 while not fired.</summary>
        public long? TriggeredOrderId { get; set; }
        public GateIoTriggerInfo Trigger { get; set; } = new();
        public GateIoTriggerOrderDetails Order { get; set; } = new();
    }

    public class GateIoTriggerOrderDetails
    {
        public NewOrderType Type { get; set; }
        public OrderSide Side { get; set; }
        public decimal Quantity { get; set; }
        /// <summary>Null for a market order.</summary>
        public decimal? Price { get; set; }
    }
}
