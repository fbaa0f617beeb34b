using System.Text.Json;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Responses.TigerX;
using JalbeDex.ApplicationCore.Primitives.Responses.TigerX.DTO;
using JalbeDex.ApplicationCore.Primitives.Responses.TigerX.WS;
using JalbeDex.ApplicationCore.Utilities.Mappings.TigerXMap;
using Xunit;

namespace JalbeDex.Tests.Trading;

/// <summary>
/// TigerX order updates arrive with upper-case wire names, which the subscription manager reads as the enums' members.
/// </summary>
public sealed class TigerXOrderUpdateTests
{
    [Fact]
    public void Order_update_with_wire_names_is_read_and_mapped()
    {
        var data = JsonSerializer.Deserialize<TigerXWebSocketResult<OrderData>>(
            """{"data":{"orderId":"1","orderState":"PARTIALLY_FILLED","side":"SELL","exchangeOrderType":"LIMIT","executedAmount":"2.5","reason":"r"}}""",
            new JsonSerializerOptions { NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowReadingFromString })!.Data!;

        Assert.Equal(OrderState.PartiallyFilled, data.OrderState);
        Assert.Equal(OrderSide.Sell, data.Side);
        Assert.Equal(2.5m, data.ExecutedAmount);
        Assert.Equal(CommonOrderStatus.PartiallyFilled, TigerXTradeMapper.MapOrderStatus(data.OrderState));
        Assert.Equal("PARTIALLY_FILLED", JsonSerializer.Serialize(OrderState.PartiallyFilled).Trim('"'));
    }
}
