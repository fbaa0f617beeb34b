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
    /// <summary>
    /// The patcher UpdaterService starts with "&lt;download folder&gt;" "&lt;app exe&gt;" once a build is
    /// unpacked; it ships in the build, not in this repository.
    /// </summary>
    public const string UpdaterExeName = "UpdaterDownloader.exe";
    /// <summary>
    /// The folder under the install folder that a downloaded build is unpacked into.
    /// </summary>
    public const string UpdaterDownloaderName = "Download";
    /// <summary>
    /// The patcher's process name.
    /// </summary>
    public const string UpdaterDownloaderExeName = "UpdaterDownloader";
    public const string ManifestFileName = "manifest.yaml";
    public const string StoryIdDatabaseFileName = "storyid.db";
    public const string FPSDatabaseFileName = "fps.db";
    public const string HTTPDBCacheFolderName = "HttpDbCache";
}
