/*
 * Carries one credentials string under the JSON key "credentials". It is empty by default.
 */
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects;

public class ExchangeCredentialsDTO
{
    [JsonPropertyName("credentials")]
    public string EncryptedCredentials { get; set; } = string.Empty;
}
