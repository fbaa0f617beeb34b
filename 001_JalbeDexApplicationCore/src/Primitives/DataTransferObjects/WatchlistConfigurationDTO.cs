/*
 * Pairs the watchlist option list with an optional section of numeric thresholds.
 */
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects;

public class WatchlistConfigurationDTO
{
    /// <summary>
    /// Has no initializer, so it stays null when the JSON lacks the key.
    /// </summary>
    [JsonPropertyName("watchlist_options")]
    public List<OptionDTO> WatchlistOptions { get; set; }

    [JsonPropertyName("generic_watchlist_configuration")]
    public GenericWatchlistConfigurationDTO? GenericWatchlistConfigurationDTO { get; set; }
}
