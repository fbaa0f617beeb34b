/*
 * Holds an exchange name as a plain string under the JSON property "exchange".
 */
namespace JalbeDex.ApplicationCore.Primitives.Models.Screener.Socket;

using System.Text.Json.Serialization;

public class ScreenerSocketExchange
{
    private string exchange;

    [JsonPropertyName("exchange")]
    public string Exchange
    {
        get => exchange;
        set => exchange = value;
    }
}
