/*
 * Order side, with the JSON names BUY and SELL.
 */
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Responses.TigerX.DTO;

public enum OrderSide
{
    [JsonStringEnumMemberName("BUY")]
    Buy,
    [JsonStringEnumMemberName("SELL")]
    Sell
}
