/*
 * Holds one error message, serialized to JSON under the key "error".
 */
using System.Text.Json.Serialization;

namespace JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Dto;

public sealed class McpErrorPayload
{
    /// <summary>
    /// Required, so every initializer must set this property.
    /// </summary>
    [JsonPropertyName("error")]
    public required string Error { get; init; }
}
