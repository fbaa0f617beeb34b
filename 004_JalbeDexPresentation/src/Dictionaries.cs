namespace JalbeDex.Presentation;

public static class Dictionaries
{
    /// <summary>
    /// File name of the updater executable (003_Updater), next to this application.
    /// </summary>
    public const string MainUpdater = "Updater.exe";
}
