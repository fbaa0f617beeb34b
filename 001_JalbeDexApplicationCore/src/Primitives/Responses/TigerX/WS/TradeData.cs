using System.Text.Json.Serialization;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;

namespace JalbeDex.ApplicationCore.Primitives.Responses.TigerX.WS;

/// <summary>
/// Trade channel item: the fill's price, fee and side that spot holdings are adjusted by.
/// </summary>
public sealed class TradeData
{
    [JsonPropertyName("price")]
    public decimal Price { get; set; }

    [JsonPropertyName("tradingFeeCoin")]
    public string TradingFeeCoin { get; set; } = string.Empty;

    [JsonPropertyName("tradingFee")]
    public decimal TradingFee { get; set; }

    [JsonPropertyName("side")]
    public TradingOperationType Side { get; set; }
}
