namespace JalbeDex.Presentation.Controls.Chart.DrawingPlottables;

/// <summary>
/// Colours of the Fibonacci retracement bands, one hex colour per level.
/// </summary>
public static class FibColorsSettings
{
    /// <summary>
    /// Level0 and Level100 share one grey, so both ends of the range look alike. Every other level
    /// has its own colour.
    /// </summary>
    public static FibColorPalette WaterPlantFibColorPalette { get; } = new(
        Level0: "#787B86",
        Level383: "#4CAF50",
        Level50: "#009688",
        Level618: "#00BCD4",
        Level786: "#2196F3",
        Level100: "#787B86",
        Level1618: "#2962FF",
        Level2618: "#9C27B0",
        Level3618: "#E91E63");
}

/// <summary>
/// Each member holds a "#RRGGBB" text. Record equality compares all nine, so two palettes with the
/// same colours are equal.
/// </summary>
public sealed record FibColorPalette(
    string Level0,
    string Level383,
    string Level50,
    string Level618,
    string Level786,
    string Level100,
    string Level1618,
    string Level2618,
    string Level3618);
