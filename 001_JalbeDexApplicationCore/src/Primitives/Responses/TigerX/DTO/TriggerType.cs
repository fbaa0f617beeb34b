/*
 * Price source for triggers, with the JSON names LAST_PRICE and MARK_PRICE.
 */
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Responses.TigerX.DTO;

public enum TriggerType
{
    [JsonStringEnumMemberName("LAST_PRICE")]
    LastPrice,
    [JsonStringEnumMemberName("MARK_PRICE")]
    MarkPrice
}
