/*
 * Models the colour theme JSON. The root holds the application theme type, the currently applied
 * instrument theme preset and a list of saved presets. Each preset carries a theme type, an
 * optional GUID, a name and a list of colour entries, where each entry pairs a colour type with a
 * hex string.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects;

/// <summary>
/// Корневая DTO-модель для конфигурации настроек цветов.
/// </summary>
public class ThemeConfigurationDTO
{
    [JsonPropertyName("application_theme")]
    public ApplicationThemeType ApplicationThemeType { get; set; } = new();

    [JsonPropertyName("current_theme_preset")]
    public InstrumentThemePresetDTO CurrentThemePreset { get; set; } = null!;
    
    [JsonPropertyName("saved_theme_presets")]
    public List<InstrumentThemePresetDTO> SavedThemePresets { get; set; } = null!;
}

public class InstrumentThemePresetDTO
{
    [JsonPropertyName("default_theme_id")]
    public ThemeType ThemeType { get; set; }
    
    [JsonPropertyName("theme_guid")]
    public Guid? ThemeGUID { get; set; }
    
    [JsonPropertyName("theme_name")]
    public string ThemeName { get; set; }

    [JsonPropertyName("theme_colors")]
    public List<ColorsDTO> ThemeColors { get; set; } = null!;
}

public class ColorsDTO
{
    [JsonPropertyName("color_id")]
    public ThemeColorType ColorType { get; set; }
    
    [JsonPropertyName("color_hex")]
    public string ColorHex { get; set; }
}
