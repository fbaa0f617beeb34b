/*
 * Position side with the JSON names NONE, LONG, SHORT and NET. None is the first member, so it is
 * the default value, zero.
 */
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Responses.TigerX.DTO;

public enum PositionSide
{
    [JsonStringEnumMemberName("NONE")]
    None,
    [JsonStringEnumMemberName("LONG")]
    Long,
    [JsonStringEnumMemberName("SHORT")]
    Short,
    [JsonStringEnumMemberName("NET")]
    Net
}
