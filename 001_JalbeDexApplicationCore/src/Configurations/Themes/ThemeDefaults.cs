namespace JalbeDex.ApplicationCore.Configurations.Themes;

/// <summary>
/// Colours a tool theme starts from before its saved configuration is applied.
/// </summary>
public static class ThemeDefaults
{
    /// <summary>
    /// The same white that ColorUtilities falls back to for an invalid hex string.
    /// </summary>
    public static string DefaultHex() => "#FFFFFF";

    /// <summary>
    /// The success colour of the dark application palette.
    /// </summary>
    public static string ProfitBadgeBackgroundHex() => "#1F9D55";

    /// <summary>
    /// The error colour of the dark application palette.
    /// </summary>
    public static string LossBadgeBackgroundHex() => "#D9534F";
}
