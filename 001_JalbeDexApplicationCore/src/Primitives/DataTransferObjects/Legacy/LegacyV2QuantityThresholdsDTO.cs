using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects.Legacy
{
    /// <summary>
    /// Quantity thresholds configuration (for density, that we get from Level2 order books).
    /// </summary>
    public class LegacyV2QuantityThresholdsDTO
    {
        /// <summary>
        /// Gets or sets the medium quantity threshold volume.
        /// </summary>
        [JsonPropertyName("medium_quantity_threshold")]
        public decimal MediumQuantityThreshold { get; set; }

        /// <summary>
        /// Gets or sets the large quantity threshold volume.
        /// </summary>
        [JsonPropertyName("large_quantity_threshold")]
        public decimal LargeQuantityThreshold { get; set; }
    }
}
