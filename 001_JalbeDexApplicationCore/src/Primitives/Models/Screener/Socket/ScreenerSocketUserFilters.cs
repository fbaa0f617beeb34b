/*
 * A user's screener filter settings, serialized with snake_case names. The user_id value must be
 * GUID text. The "Seconds" suffix appears only in the C# property name, not on the wire.
 */
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Models.Screener.Socket;

public class ScreenerSocketUserFilters
{
    [JsonPropertyName("user_id")]
    public Guid UserId { get; set; }
    
    [JsonPropertyName("exchanges")]
    public List<ScreenerSocketExchange> ScreenerSocketExchanges { get; set; }
    
    [JsonPropertyName("minimal_volume")]
    public decimal MinimalVolume { get; set; }

    [JsonPropertyName("only_spot")]
    public bool OnlySpot { get; set; } 

    [JsonPropertyName("max_distance_from_spread")]
    public decimal MaxDistanceFromSpread { get; set; } 

    [JsonPropertyName("volume_live_time")]
    public int VolumeLiveTimeSeconds { get; set; } 

}
