namespace JalbeDex.Presentation.Controls.Chart.Indicators;

/// <summary>
/// Leftover of an obfuscated name helper that AbstractIndicatorConverter calls on its JSON property
/// names; declared so the converter compiles, it hands the name back as it is.
/// </summary>
internal static class NameExtensions
{
    internal static string Eu(this string name) => name;
}
