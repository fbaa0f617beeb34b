/*
 * Order type, named LIMIT or MARKET in JSON through member-name attributes.
 */
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Responses.TigerX.DTO;

public enum OrderType
{
    [JsonStringEnumMemberName("LIMIT")]
    Limit,
    [JsonStringEnumMemberName("MARKET")]
    Market
}
