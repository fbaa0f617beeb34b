/*
 * Describes one hotkey binding in JSON: the action it triggers, a list of WPF modifier keys, and a
 * keyboard key and a mouse key, each of which is nullable.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using System.Text.Json.Serialization;
using System.Windows.Input;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects;

public class HotkeyDTO
{
    [JsonPropertyName("action")]
    public HotkeyAction Action { get; set; }

    /// <summary>
    /// This is a list, so a single binding can store several modifier keys.
    /// </summary>
    [JsonPropertyName("modifiers")] 
    public List<ModifierKeys> Modifiers { get; set; }
    
    [JsonPropertyName("key")]
    public Key? Key { get; set; }
    
    [JsonPropertyName("mouse_key")]
    public MouseKeyType? MouseKey { get; set; }
}
