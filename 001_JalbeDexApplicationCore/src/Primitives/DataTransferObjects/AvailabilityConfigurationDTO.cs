/*
 * Wraps exchange availability models under the JSON key "exchange-availability". The list starts
 * empty, so a missing key gives no entries rather than null.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

using JalbeDex.ApplicationCore.Primitives.Models.ExchangeAvailability;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects;

public class AvailabilityConfigurationDTO
{
    [JsonPropertyName("exchange-availability")]
    public List<ExchangeAvailabilityModel> ExchangeAvailabilityModels { get; set; } = [];
}
