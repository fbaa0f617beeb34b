// The JSON options, error payload and exchange/market parsing every tool piece shares.
using System.Text.Json;
using System.Text.Json.Serialization;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Dto;

namespace JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Tools;

public sealed partial class JalbeDexMcpToolHandlers
{
    /// <summary>
    /// Snake-case names and the omission of null properties define the wire shape every tool
    /// returns. Changing these options renames or adds keys for all callers.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
        WriteIndented        = false,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    };

    private static string EncodeError(string message) =>
        JsonSerializer.Serialize(new McpErrorPayload { Error = message }, Json);

    private static bool TryParseExchange(string? s, out CommonExchangeType exchange)
    {
        exchange = default;
        if (string.IsNullOrWhiteSpace(s)) return false;
        // Spaces are stripped before parsing, so a value written with spaces can match a
        // single-word enum member. Case is ignored.
        var normalized = s.Replace(" ", "", StringComparison.OrdinalIgnoreCase);
        // IsDefined rejects numeric strings that Enum.TryParse would accept, such as "99". Only
        // named members pass.
        return Enum.TryParse(normalized, ignoreCase: true, out exchange)
            && Enum.IsDefined(exchange);
    }

    private static bool TryParseMarket(string? s, out MarketType market)
    {
        market = default;
        if (string.IsNullOrWhiteSpace(s)) return false;
        // This also rejects numeric strings that are not a defined MarketType value.
        return Enum.TryParse(s, ignoreCase: true, out market) && Enum.IsDefined(market);
    }
}
