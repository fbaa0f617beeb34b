using System.Text.Json;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Common.Transport;

/// <summary>
/// 구독 단위 선언. 최초 연결과 자동 재연결 시 같은 페이로드가 자동 재전송된다.
/// </summary>
public sealed class WsSubscriptionDefinition {
    public required string Id { get; init; }
    /// <summary>
    /// Resent unchanged on every reconnect, so it must not depend on per-connection state.
    /// </summary>
    public required string SubscribePayload { get; init; }
    public string? UnsubscribePayload { get; init; }
    /// <summary>
    /// Called with each incoming message for this subscription.
    /// </summary>
    public required Action<JsonElement> OnMessage { get; init; }
}
