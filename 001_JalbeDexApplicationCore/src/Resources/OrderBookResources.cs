namespace JalbeDex.ApplicationCore.Resources;

/// <summary>
/// Pieces of the order book preset names: "Default &lt;symbol&gt;" for a pair's default preset and
/// "Custom", "Custom (1)", "Custom (2)"… for custom presets.
/// </summary>
public static class OrderBookResources
{
    public static string Preset_Default_Name_Separator => " ";

    public static string Default_Preset_Prefix => "Default";

    public static string Custom_Preset_Prefix => "Custom";

    public static string Preset_Copy_Number_Prefix => "(";

    public static string Preset_Copy_Number_Suffix => ")";
}
