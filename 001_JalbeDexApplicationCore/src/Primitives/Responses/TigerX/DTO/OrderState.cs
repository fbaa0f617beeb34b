using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Responses.TigerX.DTO;

/// <summary>
/// This is serialized as its name, so renaming a member changes the wire value.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum OrderState
{
    NEW,               // New order, pending matching
    OPEN,              // New open order LIMIT
    CANCELLED,         // Cancelled
    FILLED,            // Orders are fully filled
    PARTIALLY_FILLED,  // Orders are partially filled
    REJECT,            // Order rejected
    FAIL               // Place order failed
}
