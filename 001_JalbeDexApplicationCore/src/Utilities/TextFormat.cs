namespace JalbeDex.ApplicationCore.Utilities;

public static class TextFormat
{
    /// <summary>
    /// Suffix that tells apart watchlists made with the same default title, e.g. " 2".
    /// </summary>
    public static string NewWatchlistIndexedTitleSuffix(int index) => $" {index}";
}
