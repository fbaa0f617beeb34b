namespace JalbeDex.DataAccessLayer;

/// <summary>
/// Asset symbols with a special meaning in server messages.
/// </summary>
public static class Assets
{
    /// <summary>
    /// Symbol of placeholder entries that carry no real market.
    /// </summary>
    public const string Dummy = "DUMMY";
}
