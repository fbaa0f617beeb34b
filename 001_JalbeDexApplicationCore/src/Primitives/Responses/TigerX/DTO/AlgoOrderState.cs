/*
 * Algo order lifecycle states, each mapped to an upper-case JSON name by JsonStringEnumMemberName,
 * for example PendingNew to PENDING_NEW. These names apply only when a JsonStringEnumConverter
 * handles this type.
 */
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Responses.TigerX.DTO;

public enum AlgoOrderState
{
    [JsonStringEnumMemberName("PENDING_NEW")]
    PendingNew,
    [JsonStringEnumMemberName("NEW")]
    New,
    [JsonStringEnumMemberName("PROCESSING")]
    Processing,
    [JsonStringEnumMemberName("PENDING_CANCEL")]
    PendingCancel,
    [JsonStringEnumMemberName("CANCELLED")]
    Cancelled,
    [JsonStringEnumMemberName("COMPLETED")]
    Completed,
    [JsonStringEnumMemberName("FAILED")]
    Failed,
    [JsonStringEnumMemberName("EXPIRED")]
    Expired
}
