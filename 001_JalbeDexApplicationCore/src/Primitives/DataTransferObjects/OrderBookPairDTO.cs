/*
 * Describes one saved order book pair setup in JSON. The pair is identified by symbol, market type
 * and exchange. The remaining fields group its optional settings into nested objects for lot and
 * USD quantities, volumes, ticks, cluster and volume settings.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects;

public class OrderBookPairDTO
{
    /// <summary>
    /// Symbol has no initializer, so it stays null if the JSON omits it.
    /// </summary>
    [JsonPropertyName("symbol")]
    public string Symbol { get; set; }

    [JsonPropertyName("market_type")]
    public MarketType MarketType { get; set; }
    
    [JsonPropertyName("exchange")]
    public CommonExchangeType ExchangeType { get; set; }
    
    [JsonPropertyName("is_default")]
    public bool IsDefault { get; set; }
    
    [JsonPropertyName("preset_name")]
    public string? PresetName { get; set; }
    
    /// <summary>
    /// PresetName and Guid are both nullable, so either can be missing from a saved entry.
    /// </summary>
    [JsonPropertyName("guid")]
    public Guid? Guid { get; set; }
    
    [JsonPropertyName("lot_quantities")]
    public LotQuantitiesDTO? LotQuantities { get; set; }
    
    [JsonPropertyName("usd_quantities")]
    public UsdQuantitiesDTO? UsdQuantities { get; set; }
    
    [JsonPropertyName("volumes")]
    public VolumesDTO? Volumes { get; set; }
    
    [JsonPropertyName("ticks")]
    public TicksDTO? Ticks { get; set; }
    
    [JsonPropertyName("cluster")]
    public ClusterDTO? Cluster { get; set; }

    [JsonPropertyName("volume_settings")]
    public OrderBookVolumeSettingsDTO? VolumeSettings { get; set; }
    
    /// <summary>
    /// A nullable bool lets a missing key be told apart from an explicit false.
    /// </summary>
    [JsonPropertyName("use_dollar_mode")]
    public bool? UseDollarMode { get; set; }
}
