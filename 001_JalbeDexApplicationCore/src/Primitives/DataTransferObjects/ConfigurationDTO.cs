/*
 * Extends the inherited settings sections with a synchronized flag and a schema version, all
 * serialized under fixed snake_case JSON keys.
 */
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects
{
    public class ConfigurationDTO : ServerConfigurationDTO
    {
        #region Constants

        private const int ACTUAL_VERSION = 4;

        #endregion

        #region Properties

        [JsonIgnore]
        public static int ActualVersion
        {
            get { return ACTUAL_VERSION; }
        }

        /// <summary>
        /// A payload without a "synchronized" key leaves this false.
        /// </summary>
        [JsonPropertyName("synchronized")]
        public bool Synchronized { get; set; }

        /// <summary>
        /// The initializer sets ActualVersion (4), so new objects and JSON lacking "version" both
        /// read as version 4 rather than 0.
        /// </summary>
        [JsonPropertyName("version")]
        public int Version { get; set; } = ActualVersion;

        #endregion
    }
}
