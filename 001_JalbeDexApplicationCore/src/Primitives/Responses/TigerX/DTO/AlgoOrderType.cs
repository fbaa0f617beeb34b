/*
 * Algo order kinds, mapped by member-name attributes to the JSON strings TPSL, ATTACHED_TPSL and
 * CONDITIONAL.
 */
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Responses.TigerX.DTO;

public enum AlgoOrderType
{
    [JsonStringEnumMemberName("TPSL")]
    Tpsl,
    [JsonStringEnumMemberName("ATTACHED_TPSL")]
    AttachedTpsl,
    [JsonStringEnumMemberName("CONDITIONAL")]
    Conditional
}
