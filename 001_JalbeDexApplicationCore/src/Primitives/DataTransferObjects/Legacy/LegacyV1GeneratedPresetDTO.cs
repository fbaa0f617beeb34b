using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects.Legacy;

/// <summary>
/// Data transfer object representing a legacy generated preset configuration.
/// </summary>
public class LegacyV1GeneratedPresetDTO
{
    /// <summary>
    /// Gets or sets the limit on the number of klines (candlesticks) to retrieve.
    /// </summary>
    [JsonPropertyName("klines_limit")]
    public int KlinesLimit { get; set; }

    /// <summary>
    /// Gets or sets the type of mathematical operation used in the preset generation.
    /// </summary>
    [JsonPropertyName("math_operation_type")]
    public GeneratedPresetMathType GeneratedPresetMathType { get; set; }
}
