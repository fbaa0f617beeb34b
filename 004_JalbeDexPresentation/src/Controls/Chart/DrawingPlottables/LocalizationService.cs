namespace JalbeDex.Presentation.Controls.Chart.DrawingPlottables;

/// <summary>
/// String-keyed texts of the measuring drawings ("Graph.Utils.*"), a hidden table: the lookup is declared with no text behind it.
/// </summary>
internal sealed class LocalizationService
{
    public static LocalizationService Current { get; } = new();

    public string GetString(string key) => string.Empty;
}
