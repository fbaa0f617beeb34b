/*
 * Fills a theme configuration model's hex colour dictionary from one of nine fixed palettes,
 * picked by the model's theme type. Each palette is a static table that maps the same seventeen
 * colour slots to a hex code and an alpha byte. The public extension method picks a table and
 * passes it to a private overload. That overload formats each pair through
 * ColorUtilities.GetHexStringWithAlpha and stores the result under the slot's key. The tables are
 * shared by every caller and only read here, so the model's dictionary is the only state that
 * changes.
 */
using System.Collections.Generic;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Themes;

namespace JalbeDex.ApplicationCore.Utilities.Mappings;

public static class ToolsThemeColorsMapper
{
    /// <summary>
    /// Keeps a six-digit hex colour and its alpha byte apart in the tables; they are combined only
    /// when written into the model. Because it is a readonly record struct, reading entry.Value
    /// yields a copy, and nothing here can alter a table entry.
    /// </summary>
    private readonly record struct TokenDefinition(string HexCode, byte Alpha);

    /// <summary>
    /// Dark palette, which is also the fallback for any theme type without its own arm in the
    /// switch below. As in the other tables, SurfaceOverlay is the only entry with alpha below 255
    /// (217) and reuses the SurfaceBase hex. TextOption repeats PageBackground, and Placeholder,
    /// Separator and Neutral share one hex.
    /// </summary>
    private static readonly Dictionary<ThemeColorType, TokenDefinition> DarkTheme = new()
    {
        [ThemeColorType.PageBackground]          = new("#1B1F24", 255),
        [ThemeColorType.ForegroundPrimary]       = new("#F2F5F8", 255),
        [ThemeColorType.ForegroundPlaceholder]   = new("#9FA8B5", 255),
        [ThemeColorType.ForegroundSeparator]     = new("#9FA8B5", 255),
        [ThemeColorType.ForegroundStateSuccess]  = new("#1F9D55", 255),
        [ThemeColorType.ForegroundStateWarning]  = new("#F2A900", 255),
        [ThemeColorType.ForegroundStateError]    = new("#D9534F", 255),
        [ThemeColorType.ForegroundStateInfo]     = new("#3B82F6", 255),
        [ThemeColorType.ForegroundStateNeutral]  = new("#9FA8B5", 255),
        [ThemeColorType.Primary]                 = new("#E4572E", 255),
        [ThemeColorType.SurfaceBase]             = new("#23282F", 255),
        [ThemeColorType.SurfaceRaised]           = new("#30363F", 255),
        [ThemeColorType.SurfaceCard]             = new("#3B424C", 255),
        [ThemeColorType.SurfaceOverlay]          = new("#23282F", 217),
        [ThemeColorType.Secondary]               = new("#0A7E8A", 255),
        [ThemeColorType.Tertiary]                = new("#4B2E2B", 255),
        [ThemeColorType.TextOption]              = new("#1B1F24", 255),
    };

    /// <summary>
    /// Light palette. Its SurfaceOverlay alpha is 210, the lowest of the nine tables, on the same
    /// white as SurfaceBase. Primary and ForegroundStateSuccess share a hex, as do Secondary and
    /// ForegroundStateWarning, so editing one leaves the other unchanged.
    /// </summary>
    private static readonly Dictionary<ThemeColorType, TokenDefinition> LightTheme = new()
    {
        [ThemeColorType.PageBackground]          = new("#FAF9F6", 255),
        [ThemeColorType.ForegroundPrimary]       = new("#2E4A3F", 255),
        [ThemeColorType.ForegroundPlaceholder]   = new("#543E4C", 255),
        [ThemeColorType.ForegroundSeparator]     = new("#543E4C", 255),
        [ThemeColorType.ForegroundStateSuccess]  = new("#6C9E44", 255),
        [ThemeColorType.ForegroundStateWarning]  = new("#D8C34B", 255),
        [ThemeColorType.ForegroundStateError]    = new("#B3524E", 255),
        [ThemeColorType.ForegroundStateInfo]     = new("#2272AA", 255),
        [ThemeColorType.ForegroundStateNeutral]  = new("#543E4C", 255),
        [ThemeColorType.Primary]                 = new("#6C9E44", 255),
        [ThemeColorType.SurfaceBase]             = new("#FFFFFF", 255),
        [ThemeColorType.SurfaceRaised]           = new("#F1EEE7", 255),
        [ThemeColorType.SurfaceCard]             = new("#EAE6DE", 255),
        [ThemeColorType.SurfaceOverlay]          = new("#FFFFFF", 210),
        [ThemeColorType.Secondary]               = new("#D8C34B", 255),
        [ThemeColorType.Tertiary]                = new("#8B5C7E", 255),
        [ThemeColorType.TextOption]              = new("#FAF9F6", 255),
    };

    /// <summary>
    /// Navy palette, with the same seventeen keys as the others. SurfaceOverlay reuses SurfaceBase
    /// at alpha 217, and TextOption equals PageBackground.
    /// </summary>
    private static readonly Dictionary<ThemeColorType, TokenDefinition> NavyTheme = new()
    {
        [ThemeColorType.PageBackground]          = new("#12192C", 255),
        [ThemeColorType.ForegroundPrimary]       = new("#E4EBF7", 255),
        [ThemeColorType.ForegroundPlaceholder]   = new("#8FA2C7", 255),
        [ThemeColorType.ForegroundSeparator]     = new("#8FA2C7", 255),
        [ThemeColorType.ForegroundStateSuccess]  = new("#39D98A", 255),
        [ThemeColorType.ForegroundStateWarning]  = new("#F6C945", 255),
        [ThemeColorType.ForegroundStateError]    = new("#F75C65", 255),
        [ThemeColorType.ForegroundStateInfo]     = new("#5B8DFF", 255),
        [ThemeColorType.ForegroundStateNeutral]  = new("#8FA2C7", 255),
        [ThemeColorType.Primary]                 = new("#4C8BFF", 255),
        [ThemeColorType.SurfaceBase]             = new("#1B2741", 255),
        [ThemeColorType.SurfaceRaised]           = new("#25304F", 255),
        [ThemeColorType.SurfaceCard]             = new("#2F3A5E", 255),
        [ThemeColorType.SurfaceOverlay]          = new("#1B2741", 217),
        [ThemeColorType.Secondary]               = new("#2BC2C7", 255),
        [ThemeColorType.Tertiary]                = new("#17253B", 255),
        [ThemeColorType.TextOption]              = new("#12192C", 255),
    };

    /// <summary>
    /// Creamy palette. SurfaceOverlay uses the SurfaceBase hex at alpha 214, and TextOption equals
    /// PageBackground.
    /// </summary>
    private static readonly Dictionary<ThemeColorType, TokenDefinition> CreamyTheme = new()
    {
        [ThemeColorType.PageBackground]          = new("#F6EFE7", 255),
        [ThemeColorType.ForegroundPrimary]       = new("#3E2A1E", 255),
        [ThemeColorType.ForegroundPlaceholder]   = new("#766151", 255),
        [ThemeColorType.ForegroundSeparator]     = new("#766151", 255),
        [ThemeColorType.ForegroundStateSuccess]  = new("#2F8F4E", 255),
        [ThemeColorType.ForegroundStateWarning]  = new("#D9891B", 255),
        [ThemeColorType.ForegroundStateError]    = new("#C6453E", 255),
        [ThemeColorType.ForegroundStateInfo]     = new("#4A8EE6", 255),
        [ThemeColorType.ForegroundStateNeutral]  = new("#766151", 255),
        [ThemeColorType.Primary]                 = new("#B26B3A", 255),
        [ThemeColorType.SurfaceBase]             = new("#FFF7EE", 255),
        [ThemeColorType.SurfaceRaised]           = new("#EDE4D6", 255),
        [ThemeColorType.SurfaceCard]             = new("#E3D8C8", 255),
        [ThemeColorType.SurfaceOverlay]          = new("#FFF7EE", 214),
        [ThemeColorType.Secondary]               = new("#8C7355", 255),
        [ThemeColorType.Tertiary]                = new("#6C4A35", 255),
        [ThemeColorType.TextOption]              = new("#F6EFE7", 255),
    };

    /// <summary>
    /// Grayscale palette, which departs from the pattern of the other tables in three places.
    /// TextOption matches ForegroundPrimary rather than PageBackground. SurfaceOverlay uses the
    /// ForegroundPrimary hex at alpha 222 rather than the SurfaceBase hex. ForegroundStateNeutral
    /// matches Primary rather than ForegroundPlaceholder.
    /// </summary>
    private static readonly Dictionary<ThemeColorType, TokenDefinition> GrayscaleTheme = new()
    {
        [ThemeColorType.PageBackground]          = new("#F3F4F6", 255),
        [ThemeColorType.ForegroundPrimary]       = new("#17191D", 255),
        [ThemeColorType.ForegroundPlaceholder]   = new("#554B48", 255),
        [ThemeColorType.ForegroundSeparator]     = new("#554B48", 255),
        [ThemeColorType.ForegroundStateSuccess]  = new("#1A2B1A", 255),
        [ThemeColorType.ForegroundStateWarning]  = new("#4A3E2D", 255),
        [ThemeColorType.ForegroundStateError]    = new("#3D2D2D", 255),
        [ThemeColorType.ForegroundStateInfo]     = new("#33363A", 255),
        [ThemeColorType.ForegroundStateNeutral]  = new("#D7D3DC", 255),
        [ThemeColorType.Primary]                 = new("#D7D3DC", 255),
        [ThemeColorType.SurfaceBase]             = new("#1F2428", 255),
        [ThemeColorType.SurfaceRaised]           = new("#2A2F35", 255),
        [ThemeColorType.SurfaceCard]             = new("#33363A", 255),
        [ThemeColorType.SurfaceOverlay]          = new("#17191D", 222),
        [ThemeColorType.Secondary]               = new("#554B48", 255),
        [ThemeColorType.Tertiary]                = new("#1F2428", 255),
        [ThemeColorType.TextOption]              = new("#17191D", 255),
    };

    /// <summary>
    /// High-contrast palette. SurfaceOverlay is SurfaceBase white at alpha 217, and TextOption
    /// equals PageBackground.
    /// </summary>
    private static readonly Dictionary<ThemeColorType, TokenDefinition> HighContrastTheme = new()
    {
        [ThemeColorType.PageBackground]          = new("#FFF8F5", 255),
        [ThemeColorType.ForegroundPrimary]       = new("#1E1E22", 255),
        [ThemeColorType.ForegroundPlaceholder]   = new("#454549", 255),
        [ThemeColorType.ForegroundSeparator]     = new("#454549", 255),
        [ThemeColorType.ForegroundStateSuccess]  = new("#1F8A2E", 255),
        [ThemeColorType.ForegroundStateWarning]  = new("#C77E00", 255),
        [ThemeColorType.ForegroundStateError]    = new("#B00020", 255),
        [ThemeColorType.ForegroundStateInfo]     = new("#0055FF", 255),
        [ThemeColorType.ForegroundStateNeutral]  = new("#454549", 255),
        [ThemeColorType.Primary]                 = new("#E5533E", 255),
        [ThemeColorType.SurfaceBase]             = new("#FFFFFF", 255),
        [ThemeColorType.SurfaceRaised]           = new("#F0EDE9", 255),
        [ThemeColorType.SurfaceCard]             = new("#E5E1DC", 255),
        [ThemeColorType.SurfaceOverlay]          = new("#FFFFFF", 217),
        [ThemeColorType.Secondary]               = new("#0A2A4A", 255),
        [ThemeColorType.Tertiary]                = new("#4A0D2A", 255),
        [ThemeColorType.TextOption]              = new("#FFF8F5", 255),
    };

    /// <summary>
    /// NeonAbyss palette. Primary and ForegroundStateInfo share one hex, so a change to either
    /// should be made deliberately in both places.
    /// </summary>
    private static readonly Dictionary<ThemeColorType, TokenDefinition> NeonAbyssTheme = new()
    {
        [ThemeColorType.PageBackground]          = new("#0A0B12", 255),
        [ThemeColorType.ForegroundPrimary]       = new("#ECEEF5", 255),
        [ThemeColorType.ForegroundPlaceholder]   = new("#8E93A6", 255),
        [ThemeColorType.ForegroundSeparator]     = new("#8E93A6", 255),
        [ThemeColorType.ForegroundStateSuccess]  = new("#00D084", 255),
        [ThemeColorType.ForegroundStateWarning]  = new("#FFB020", 255),
        [ThemeColorType.ForegroundStateError]    = new("#FF3B6C", 255),
        [ThemeColorType.ForegroundStateInfo]     = new("#00D9FF", 255),
        [ThemeColorType.ForegroundStateNeutral]  = new("#8E93A6", 255),
        [ThemeColorType.Primary]                 = new("#00D9FF", 255),
        [ThemeColorType.SurfaceBase]             = new("#11121D", 255),
        [ThemeColorType.SurfaceRaised]           = new("#1A1C2B", 255),
        [ThemeColorType.SurfaceCard]             = new("#22243A", 255),
        [ThemeColorType.SurfaceOverlay]          = new("#11121D", 217),
        [ThemeColorType.Secondary]               = new("#A64DFF", 255),
        [ThemeColorType.Tertiary]                = new("#241834", 255),
        [ThemeColorType.TextOption]              = new("#0A0B12", 255),
    };

    /// <summary>
    /// Fjord palette. SurfaceOverlay is the SurfaceBase hex at alpha 212, and TextOption equals
    /// PageBackground.
    /// </summary>
    private static readonly Dictionary<ThemeColorType, TokenDefinition> FjordTheme = new()
    {
        [ThemeColorType.PageBackground]          = new("#EDF1F2", 255),
        [ThemeColorType.ForegroundPrimary]       = new("#233436", 255),
        [ThemeColorType.ForegroundPlaceholder]   = new("#5A6E70", 255),
        [ThemeColorType.ForegroundSeparator]     = new("#5A6E70", 255),
        [ThemeColorType.ForegroundStateSuccess]  = new("#3A9B68", 255),
        [ThemeColorType.ForegroundStateWarning]  = new("#C89412", 255),
        [ThemeColorType.ForegroundStateError]    = new("#C25550", 255),
        [ThemeColorType.ForegroundStateInfo]     = new("#2B7DC4", 255),
        [ThemeColorType.ForegroundStateNeutral]  = new("#5A6E70", 255),
        [ThemeColorType.Primary]                 = new("#5D7E7B", 255),
        [ThemeColorType.SurfaceBase]             = new("#FDFDFF", 255),
        [ThemeColorType.SurfaceRaised]           = new("#E6ECEE", 255),
        [ThemeColorType.SurfaceCard]             = new("#DAE0E3", 255),
        [ThemeColorType.SurfaceOverlay]          = new("#FDFDFF", 212),
        [ThemeColorType.Secondary]               = new("#97830C", 255),
        [ThemeColorType.Tertiary]                = new("#376E6A", 255),
        [ThemeColorType.TextOption]              = new("#EDF1F2", 255),
    };

    /// <summary>
    /// Limestone palette. Secondary and ForegroundStateWarning share a hex, and SurfaceOverlay is
    /// the SurfaceBase hex at alpha 212.
    /// </summary>
    private static readonly Dictionary<ThemeColorType, TokenDefinition> LimestoneTheme = new()
    {
        [ThemeColorType.PageBackground]          = new("#FBF8F0", 255),
        [ThemeColorType.ForegroundPrimary]       = new("#2F3B45", 255),
        [ThemeColorType.ForegroundPlaceholder]   = new("#5D6F74", 255),
        [ThemeColorType.ForegroundSeparator]     = new("#5D6F74", 255),
        [ThemeColorType.ForegroundStateSuccess]  = new("#6BB549", 255),
        [ThemeColorType.ForegroundStateWarning]  = new("#E3CA40", 255),
        [ThemeColorType.ForegroundStateError]    = new("#C97954", 255),
        [ThemeColorType.ForegroundStateInfo]     = new("#2272AA", 255),
        [ThemeColorType.ForegroundStateNeutral]  = new("#5D6F74", 255),
        [ThemeColorType.Primary]                 = new("#79B54F", 255),
        [ThemeColorType.SurfaceBase]             = new("#FFFEF9", 255),
        [ThemeColorType.SurfaceRaised]           = new("#F2EFE8", 255),
        [ThemeColorType.SurfaceCard]             = new("#E9E5DD", 255),
        [ThemeColorType.SurfaceOverlay]          = new("#FFFEF9", 212),
        [ThemeColorType.Secondary]               = new("#E3CA40", 255),
        [ThemeColorType.Tertiary]                = new("#9C6549", 255),
        [ThemeColorType.TextOption]              = new("#FBF8F0", 255),
    };

    /// <summary>
    /// Extension entry point: callers write model.ApplyTheme() after setting model.Type. The theme
    /// type is read once at call time, so changing Type later has no effect until this is called
    /// again. If model is null, reading model.Type throws NullReferenceException before anything is
    /// written.
    /// </summary>
    public static void ApplyTheme(this ToolsThemeConfigurationModel model)
    {
        // Each named ThemeType selects its own table. Any other value falls to the discard arm and
        // gets DarkTheme, so an unrecognised or out-of-range enum value never throws here. For
        // example, a value cast from an integer with no arm below still receives the dark colours.
        // A new ThemeType member needs its own arm, or it silently renders as Dark.
        var definition = model.Type switch
        {
            ThemeType.Dark => DarkTheme,
            ThemeType.Light => LightTheme,
            ThemeType.Navy => NavyTheme,
            ThemeType.Creamy => CreamyTheme,
            ThemeType.Grayscale => GrayscaleTheme,
            ThemeType.HighContrast => HighContrastTheme,
            ThemeType.NeonAbyss => NeonAbyssTheme,
            ThemeType.Fjord => FjordTheme,
            ThemeType.Limestone => LimestoneTheme,
            _ => DarkTheme,
        };

        // With two arguments, this call binds to the private overload below, not back to this
        // method, so there is no recursion.
        ApplyTheme(model, definition);
    }

    /// <summary>
    /// Writes through the dictionary indexer, which adds missing keys and overwrites existing ones.
    /// Nothing is cleared first, so any key already in HexDictionary that the chosen table lacks
    /// keeps its old value. Since all nine tables hold the same seventeen keys, switching from one
    /// theme to another replaces every slot they define.
    /// </summary>
    private static void ApplyTheme(ToolsThemeConfigurationModel model, Dictionary<ThemeColorType, TokenDefinition> definition)
    {
        // Keys within one table are distinct, so the dictionary's enumeration order does not
        // affect the final contents of HexDictionary.
        foreach (var entry in definition)
        {
            // The hex and alpha are stored only in the form returned by GetHexStringWithAlpha. For
            // example, under Dark, SurfaceOverlay receives the result of
            // GetHexStringWithAlpha("#23282F", 217), and Primary receives the result for
            // ("#E4572E", 255).
            model.HexDictionary[entry.Key] = ColorUtilities.GetHexStringWithAlpha(entry.Value.HexCode, entry.Value.Alpha);
        }
    }
}
