namespace JalbeDex.Presentation.Controls.OrderBook.TicksClusterPlot;

/// <summary>
/// Fixed texts of a tick cluster column: the time format of its date cell and the text of a column
/// with no difference yet.
/// </summary>
internal static class TickClusterColumnStrings
{
    public const string DateTextFormat = "HH:mm:ss";

    public const string EmptyDifferenceColumn = "";
}
