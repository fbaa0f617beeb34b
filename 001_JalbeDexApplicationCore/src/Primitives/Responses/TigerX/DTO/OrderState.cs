using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Responses.TigerX.DTO;

/// <summary>
/// This is serialized as the name given by JsonStringEnumMemberName.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum OrderState
{
    [JsonStringEnumMemberName("NEW")]
    New,               // New order, pending matching
    [JsonStringEnumMemberName("OPEN")]
    Open,              // New open order LIMIT
    [JsonStringEnumMemberName("CANCELLED")]
    Cancelled,         // Cancelled
    [JsonStringEnumMemberName("FILLED")]
    Filled,            // Orders are fully filled
    [JsonStringEnumMemberName("PARTIALLY_FILLED")]
    PartiallyFilled,  // Orders are partially filled
    [JsonStringEnumMemberName("REJECT")]
    Reject,            // Order rejected
    [JsonStringEnumMemberName("FAIL")]
    Fail,              // Place order failed
    [JsonStringEnumMemberName("EXPIRED")]
    Expired            // Order expired
}
