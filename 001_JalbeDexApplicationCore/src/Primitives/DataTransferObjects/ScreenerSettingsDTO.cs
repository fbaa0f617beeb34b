/*
 * Models the screener configuration JSON. The root wraps the screener options. These nest settings
 * in a two-level integer-keyed dictionary of market configurations and also hold filtered pairs
 * and global option lists.
 */
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects;

public sealed class ScreenerConfigurationDTO
{
    [JsonPropertyName("screener_options")]
    public ScreenerOptionsDTO ScreenerOptions { get; set; } = new();
}

public sealed class ScreenerOptionsDTO
{
    /// <summary>
    /// JSON object keys are strings, and here they are read as ints. For example, {"1": {"2":
    /// {...}}} becomes Exchanges[1][2], a MarketConfigDTO.
    /// </summary>
    [JsonPropertyName("exchanges")]
    public Dictionary<int, Dictionary<int, MarketConfigDTO>> Exchanges { get; set; } = new();
    
    [JsonPropertyName("filtered_pairs")]
    public List<PairDTO> FilteredPairs { get; set; }
    
    [JsonPropertyName("global_options")]
    public List<OptionDTO> GlobalOptions { get; set; }
}

public sealed class MarketConfigDTO
{
    /// <summary>
    /// Enabled is nullable, so a missing key stays null instead of false.
    /// </summary>
    [JsonPropertyName("enabled")]
    public bool? Enabled { get; set; }
    
    [JsonPropertyName("liquidity")]
    public LiquidityConfigDTO Liquidity { get; set; }
    
    [JsonPropertyName("notifications")]
    public NotificationsConfigDTO Notifications { get; set; }
    
    [JsonPropertyName("market_options")]
    public List<OptionDTO> MarketOptions { get; set; }
}
