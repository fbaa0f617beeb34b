/*
 * Holds hotkey settings as a JSON list of option entries under hotkey_options.
 */
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects;

public class HotkeyConfigurationDTO
{
    [JsonPropertyName("hotkey_options")]
    public List<OptionDTO> HotkeylOptions { get; set; }
}
