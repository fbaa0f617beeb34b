// Stand-in for GateIo.Net (not served here): the spot trigger (price-triggered) order model the project maps. Like the other
// models it is plain data; a value the stand-in exchange does not keep stays null.
using GateIo.Net.Enums;

namespace GateIo.Net.Objects.Models
{
    /// <summary>The order a spot trigger order places once its price is reached.</summary>
    public class GateIoTriggerOrderDetails
    {
        public string Symbol { get; set; } = string.Empty;
        public OrderSide Side { get; set; }
        public NewOrderType Type { get; set; }
        /// <summary>Null for a market order.</summary>
        public decimal? Price { get; set; }
        public decimal Quantity { get; set; }
    }

    public class GateIoTriggerOrder
    {
        public long Id { get; set; }
        public string Symbol { get; set; } = string.Empty;
        public TriggerOrderStatus? Status { get; set; }
        public GateIoTriggerInfo Trigger { get; set; } = new();
        public GateIoTriggerOrderDetails Order { get; set; } = new();
        /// <summary>The order placed once triggered; null or 0 while not fired.</summary>
        public long? TriggeredOrderId { get; set; }
        public DateTime CreateTime { get; set; }
    }
}
