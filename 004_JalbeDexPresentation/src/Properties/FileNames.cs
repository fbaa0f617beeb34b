namespace JalbeDex.Presentation.Properties;

internal static class FileNames
{
    /// <summary>
    /// Value of a stored JSON setting that has never been written.
    /// </summary>
    public const string DefaultSettings = "Default";
}
