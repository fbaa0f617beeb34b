/*
 * JSON payload carrying a single registration token under the snake_case key registration_token.
 */
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Models.Cerberus;

public class CerberusConnect
{
	[JsonPropertyName("registration_token")]
	public string RegistrationToken { get; set; } = string.Empty;
}
