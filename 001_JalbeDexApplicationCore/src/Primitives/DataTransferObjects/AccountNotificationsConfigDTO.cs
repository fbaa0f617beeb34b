/*
 * Holds notification settings read from JSON: a top-level switch plus rules keyed by integer, each
 * with a switch, a threshold and free-form parameters. Every member is nullable, so absent keys
 * stay null.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects;

public sealed class NotificationsConfigDTO
{
    [JsonPropertyName("enabled")]
    public bool? Enabled { get; set; }

    [JsonPropertyName("rules")]
    public Dictionary<int, RuleConfigDTO>? Rules { get; set; }
}

public sealed class RuleConfigDTO
{
    [JsonPropertyName("enabled")]
    public bool? Enabled { get; set; }

    [JsonPropertyName("threshold")]
    public decimal? Threshold { get; set; }

    [JsonPropertyName("params")]
    public Dictionary<string, object?>? Params { get; set; }
}
