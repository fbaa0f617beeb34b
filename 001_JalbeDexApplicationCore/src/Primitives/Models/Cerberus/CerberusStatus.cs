/*
 * Sealed, init-only JSON snapshot of a status record. Strings default to empty rather than null,
 * and a missing created_at leaves DateTime's default value.
 */
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Models.Cerberus;

public sealed class CerberusStatus
{
	[JsonPropertyName("user_id")]
	public string UserId { get; init; } = string.Empty;

	[JsonPropertyName("telegram_user_id")]
	public string TelegramUserId { get; init; } = string.Empty;

	[JsonPropertyName("status")]
	public string Status { get; init; } = string.Empty;

	[JsonPropertyName("created_at")]
	public DateTime CreatedAt { get; init; }
}
