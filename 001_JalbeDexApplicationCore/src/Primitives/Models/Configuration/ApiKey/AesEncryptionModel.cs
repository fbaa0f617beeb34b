using System;
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey;

/// <summary>
/// Represents the AES encryption parameters used for secure API key storage.
/// </summary>
public class AesEncryptionModel
{
    /// <summary>
    /// Gets or sets the encryption key used for AES encryption.
    /// </summary>
    [JsonPropertyName("ckey")]
    public string Key { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the initialization vector used for AES encryption.
    /// </summary>
    [JsonPropertyName("init_vector")]
    public string InitializationVector { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the unique identifier of the device that encrypted these credentials.
    /// Used to prevent copying encrypted API keys across different devices.
    /// </summary>
    [JsonPropertyName("device_id")]
    public Guid DeviceId { get; set; } = Guid.Empty;
}
