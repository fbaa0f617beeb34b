namespace Updater;

/// <summary>
/// File and process names of the installed build that UpdaterService works with.
/// </summary>
public static class Constant
{
    public const string AppExeName = "JalbeDex.Presentation.exe";
    /// <summary>
    /// The argument 004's CheckerService.IsLaunchedByUpdater looks for.
    /// </summary>
    public const string AppLaunchedByUpdaterArgument = "--checked";
    public const string UpdaterExeName = "Updater.exe";
    public const string UpdaterDownloaderName = "UpdaterDownloader";
    public const string UpdaterDownloaderExeName = "UpdaterDownloader";
    public const string ManifestFileName = "manifest.yaml";
    public const string StoryIdDatabaseFileName = "storyid.db";
    public const string FPSDatabaseFileName = "fps.db";
    public const string HTTPDBCacheFolderName = "HttpDbCache";
}
