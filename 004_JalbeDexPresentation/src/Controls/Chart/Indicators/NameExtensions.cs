namespace JalbeDex.Presentation.Controls.Chart.Indicators;

/// <summary>
/// The name helper AbstractIndicatorConverter calls on its JSON property names: it hands the name back as it is.
/// </summary>
internal static class NameExtensions
{
    internal static string Eu(this string name) => name;
}
