/*
 * Keeps the working directory in step with a server manifest that maps relative file paths to
 * SHA-256 hashes. UpdateClient first rehashes the local files, then fetches the server manifest
 * and works out which files are new or changed and which exist only locally. It deletes local-only
 * files except preserved ones. If nothing changed it starts the app; otherwise it posts the
 * changed paths, extracts the returned zip into a download folder, saves the server manifest and
 * starts the updater executable. Every path is resolved against Environment.CurrentDirectory.
 */
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Updater.Extensions;
using Updater.Requests;

namespace Updater.Services;

public class UpdaterService
{
    /// <summary>
    /// Relative Url requests go through this HttpClient's base address, and the domain manager is
    /// used to change where they are sent.
    /// </summary>
    public UpdaterService (ManifestYamlParser manifestYamlParser, HttpClient httpClient, DomainManager domainManager, GeoLocationService geoLocationService, ILogger<UpdaterService> logger)
    {
        this.manifestYamlParser = manifestYamlParser;
        this.httpClient = httpClient;
        this.domainManager = domainManager;
        this.geoLocationService = geoLocationService;
        this.logger = logger;
    }

    #region VarKeeper

    private readonly ManifestYamlParser manifestYamlParser;
    private readonly HttpClient         httpClient;
    private readonly DomainManager      domainManager;
    private readonly GeoLocationService geoLocationService;
    private readonly ILogger<UpdaterService> logger;

    /// <summary>
    /// These three paths are fixed when the service is built, so a later change of working
    /// directory does not move them.
    /// </summary>
    private readonly string targetAppExePath       = Path.Join(Environment.CurrentDirectory, Constant.AppExeName);
    private readonly string updaterExePath         = Path.Join(Environment.CurrentDirectory, Constant.UpdaterExeName);
    private readonly string updaterDownloaderPath = Path.Join(Environment.CurrentDirectory, Constant.UpdaterDownloaderName);

    #endregion

    /// <summary>
    /// Each failure is reported through callBack and ends the method early. At that point the
    /// manifest rebuilt from disk is already saved, and local-only files may already be deleted.
    /// </summary>
    public async Task UpdateClient (Action<string> callBack)
    {
        // In restricted areas the domain is switched before any request, so the manifest fetch
        // already uses the switched domain.
        if (await geoLocationService.IsInRestrictedAreasAsync())
        {
            domainManager.SwitchDomain();
        }

        // Rehashing the files on disk first makes the diff below reflect files edited or removed
        // since the last run, not what was last saved.
        await RefreshLocalManifest();

        callBack("Get Local Manifest...");
        Dictionary<string, string>? serverManifest = await GetServerManifest();

        if (serverManifest == null)
        {
            callBack("Request failed.\nExit in 1.5s.");
            await Task.Delay(1500);
            return;
        }

        // A missing manifest file becomes an empty dictionary, so every server entry is then
        // treated as a download.
        Dictionary<string, string> localManifest = await GetLocalManifest() ?? [];

        logger.LogInformation("CalcDifferenceStart");
        logger.LogInformation("ChangedFilesCalculateStart");
        // For example, server {a.dll: AB, b.dll: CD} and local {a.dll: ab, c.txt: EF} give [b.dll]
        // here, because the hash comparison ignores case, and [c.txt] as the local-only list.
        List<string> requestDownLoadFiles = serverManifest
                                            .Where(kvp =>
                                                       !localManifest.ContainsKey(kvp.Key) ||
                                                       !localManifest[kvp.Key]
                                                           .Equals(kvp.Value, StringComparison.OrdinalIgnoreCase))
                                            .Select(kvp => kvp.Key)
                                            .ToList();

        logger.LogInformation("ChangedFilesCalculateEnd");
        logger.LogInformation("LocalOnlyFilesCalculateStart");

        List<string> localOnlyFiles = localManifest.Keys.Except(serverManifest.Keys).ToList();

        logger.LogInformation("LocalOnlyFilesCalculateEnd");
        logger.LogInformation("CalcDifferenceEnd");

        // This runs before the up-to-date check, so stale files are removed even when nothing
        // needs downloading.
        DeleteUnusedFiles(localOnlyFiles);

        if (requestDownLoadFiles.Count == 0)
        {
            logger.LogInformation("AppAlreadyLatestVersion");
            RunApp();
            return;
        }
        logger.LogInformation("RequestLatestVersionStart");

        List<ManifestFile> manifestFiles =
            requestDownLoadFiles.Select(filePath => new ManifestFile(filePath)).ToList();

        // Only the paths are sent; the contents of the returned archive come from the server.
        GetLatestBuildRequest requestBody = new(manifestFiles);
        callBack("Fetching latest build");

        logger.LogInformation("CreatePost");
        HttpRequestMessage request =
            new(HttpMethod.Post, Url.Build)
            {
                Content = JsonContent.Create(requestBody),
            };

        HttpResponseMessage response = null!;

        // The flag becomes 1 only when the 15 second token cancels the first send, and that
        // selects the retry on the switched domain.
        int i = 0;
        //MainDomain
        try
        {
            using CancellationTokenSource cts = new (TimeSpan.FromSeconds(15));

            logger.LogInformation("ProcessingRequest: {Url}", httpClient.BaseAddress + Url.Build);
            response = await httpClient.SendAsync(
                           request,
                           HttpCompletionOption.ResponseHeadersRead,
                           cts.Token);

            logger.LogInformation("Result: {statusCode}", response.StatusCode);
        }
        catch (OperationCanceledException)
        {
            i = 1;
        }

        //Second
        if (i == 1)
        {
            logger.LogWarning("ConnectionTimeOutSwitchingDomain");
            callBack("Connection timeout. Switching domain...");
            await domainManager.SwitchDomain();
            // A new message is built because HttpClient will not send the same HttpRequestMessage
            // twice.
            var requestSecond = new HttpRequestMessage(HttpMethod.Post, Url.Build) {
                Content = JsonContent.Create(requestBody),
            };

            logger.LogInformation("SecondSendPostTo: {Url}", domainManager.GetCurrentDomain(true)?.ToString() + Url.Build);
            // The retry carries no token, so it waits as long as the client's own timeout allows.
            response = await httpClient.SendAsync(requestSecond);
            logger.LogInformation("SecondResult: {statusCode}", response.StatusCode);
        }

        if (!response.IsSuccessStatusCode)
        {
            logger.LogWarning("RequestLatestVersionFailed: {StatusCode}", response.StatusCode);
            callBack("Request failed.\nExit in 1.5s.");
            await Task.Delay(1500);
            return;
        }

        //Success
        logger.LogInformation("RequestLatestVersionSuccess");
        callBack("Downloading");


        Stream? stream = null;

        try
        {
            // The catches below tell a TimeoutException, logged as a read timeout, apart from any
            // other failure while opening the body stream.
            stream = await response.Content.ReadAsStreamAsync().TimeoutAfter(TimeSpan.FromSeconds(60));
            logger.LogInformation("StreamLoaded");
        }
        catch (TimeoutException ex)
        {
            logger.LogError(ex, "StreamReadTimeout");
            callBack("Download timeout.\nRestart Updater.");

            return;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "StreamReadFailed");
            callBack("Download error.\nRestart Updater.");
            return;
        }

        callBack("Extracting");

        try
        {
            // Length is read only from seekable streams, because a non-seekable stream throws
            // NotSupportedException on Length.
            if (stream.CanSeek)
            {
                logger.LogInformation("ArchiveSize: {LengthBytes}", stream.Length);
            }

            // With overwrite set to true, files left in the folder by an earlier download are
            // replaced instead of causing an error.
            ZipFile.ExtractToDirectory(stream, updaterDownloaderPath, true);

            logger.LogInformation("ExtractionCompleted: {TargetPath}", updaterDownloaderPath);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "ExtractionFailed");
            callBack("Extraction error.\nRestart Updater.");
            return;
        }

        // Every extracted file and subfolder gets the current time in place of the times stored in
        // the archive entries.
        SetFilesTime(updaterDownloaderPath, DateTime.Now);

        // The manifest is saved before the updater process starts, and the next run's
        // RefreshLocalManifest rehashes whatever is actually on disk.
        await SaveLocalManifest(serverManifest);

        RunUpdaterDownloader();
    }

    #region Helper

    /// <summary>
    /// Recursion goes depth-first: a subdirectory's contents are stamped before the subdirectory
    /// itself, and this level's files come last.
    /// </summary>
    private void SetFilesTime (string path, DateTime time)
    {
        foreach (string directory in Directory.GetDirectories(path))
        {
            SetFilesTime(directory, time);
            Directory.SetLastWriteTime(directory, time);
            Directory.SetCreationTime(directory, time);
        }

        foreach (string file in Directory.GetFiles(path))
        {
            File.SetLastWriteTime(file, time);
            File.SetCreationTime(file, time);
        }
    }

    /// <summary>
    /// Removes entries for files no longer present and adds or updates entries whose hash differs.
    /// User-state files are skipped both ways, so any such entry already in the manifest is
    /// dropped.
    /// </summary>
    private async Task RefreshLocalManifest ()
    {
        Dictionary<string, string> localManifest = await GetLocalManifest() ?? [];

        string[] files = Directory.GetFiles(Environment.CurrentDirectory, "*", SearchOption.AllDirectories);

        // Keys use forward slashes on every platform, so they match server keys in the
        // exact-string lookups.
        List<string> existingFiles = files
                                     .Select(file => Path.GetRelativePath(Environment.CurrentDirectory, file)
                                                         .Replace(Path.DirectorySeparatorChar, '/'))
                                     .Where(relativePath => !IsUserStateFile(relativePath))
                                     .ToList();

        // ToList copies the keys so entries can be removed while looping.
        foreach (string key in localManifest.Keys.ToList())
        {
            if (!existingFiles.Contains(key))
            {
                localManifest.Remove(key);
            }
        }

        foreach (string file in files)
        {
            string relativePath = Path.GetRelativePath(Environment.CurrentDirectory, file)
                                      .Replace(Path.DirectorySeparatorChar, '/');

            if (IsUserStateFile(relativePath))
            {
                continue;
            }

            // Each file that is not user state is hashed in full, including any files inside the
            // download folder, since it lies under the current directory.
            string hash = CreateHash(file);

            if (!localManifest.TryGetValue(relativePath, out string? storedHash) ||
                !storedHash.Equals(hash, StringComparison.OrdinalIgnoreCase))
            {
                localManifest[relativePath] = hash;
            }
        }

        await SaveLocalManifest(localManifest);
    }

    /// <summary>
    /// Returns null rather than an empty dictionary when no manifest file exists; both callers
    /// substitute an empty one.
    /// </summary>
    private async Task<Dictionary<string, string>?> GetLocalManifest()
    {
        var manifestPath = Path.Join(Environment.CurrentDirectory, Constant.ManifestFileName);
        if (!File.Exists(manifestPath))
        {
            return null;
        }

        return manifestYamlParser.Deserialize(await File.ReadAllLinesAsync(manifestPath));
    }

    /// <summary>
    /// Returns null on a non-success status. Exceptions thrown by GetAsync are not caught here and
    /// reach UpdateClient.
    /// </summary>
    private async Task<Dictionary<string, string>?> GetServerManifest()
    {
        logger.LogInformation("ProcessingRequest: {Url}", httpClient.BaseAddress + Url.Manifest);
        HttpResponseMessage response = await httpClient.GetAsync(Url.Manifest);

        if (!response.IsSuccessStatusCode)
        {
            return null;
        }

        logger.LogInformation("RequestSucceeded");

        string body = await response.Content.ReadAsStringAsync();

        logger.LogInformation("ReadingManifest");
        Dictionary<string, string> data = manifestYamlParser.Deserialize(body);

        logger.LogInformation("ServerManifestRetrieved");
        return data;
    }

    /// <summary>
    /// The StreamWriter replaces any existing file, and disposal flushes and closes it.
    /// </summary>
    private async Task SaveLocalManifest (Dictionary<string, string> localManifest)
    {
        var            localManifestPath = Path.Join(Environment.CurrentDirectory, Constant.ManifestFileName);
        await using StreamWriter writer = new (localManifestPath);

        await writer.WriteAsync(manifestYamlParser.Serialize(localManifest));
    }

    /// <summary>
    /// Kills processes named UpdaterDownloaderExeName before starting the app with the argument
    /// that marks it as launched by the updater.
    /// </summary>
    private void RunApp ()
    {
        foreach (Process process in Process.GetProcessesByName(Constant.UpdaterDownloaderExeName))
        {
            process.Kill();
        }

        Process.Start(targetAppExePath, Constant.AppLaunchedByUpdaterArgument);
    }

    /// <summary>
    /// First copies the downloaded updater executable over the current one, then starts it with the
    /// quoted download folder and app path as its two arguments.
    /// </summary>
    private void RunUpdaterDownloader ()
    {
        RestoreUserFiles();

        var argument =
            $"\"{updaterDownloaderPath}\" \"{targetAppExePath}\"";

        Process.Start(updaterExePath, argument);
    }

    /// <summary>
    /// Returns the uppercase hex SHA-256 of the file contents, 64 characters long; for example,
    /// bytes 0A and 1B render as "0A1B".
    /// </summary>
    private string CreateHash (string filePath)
    {
        using SHA256     sha256 = SHA256.Create();
        using FileStream stream = File.OpenRead(filePath);

        byte[] hashBytes = sha256.ComputeHash(stream);

        return BitConverter.ToString(hashBytes).Replace("-", string.Empty).ToUpperInvariant();
    }

    /// <summary>
    /// Each relative path is joined onto the current directory, and paths whose file is already
    /// gone are skipped without error.
    /// </summary>
    private void DeleteUnusedFiles(IEnumerable<string> localOnlyFiles)
    {
        foreach (string relativePath in localOnlyFiles)
        {
            //NotUpdateFiles
            if (IsPreserveFile(relativePath))
            {
                continue;
            }
            string file = Path.Join(Environment.CurrentDirectory, relativePath);
            if (File.Exists(file))
            {
                File.Delete(file);
            }
        }
    }

    /// <summary>
    /// Flags the manifest itself, two database files and data files under plugin folders starting
    /// with Patch_. Manifest rebuilding ignores these files, and deletion skips them.
    /// </summary>
    private static bool IsUserStateFile(string relativePath)
    {
        if (string.IsNullOrEmpty(relativePath))
        {
            return false;
        }

        var file = Path.GetFileName(relativePath);
        if (string.IsNullOrEmpty(file))
        {
            return false;
        }

        if (file.Equals(Constant.ManifestFileName, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        if (file.Equals(Constant.StoryIdDatabaseFileName, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        if (file.Equals(Constant.FPSDatabaseFileName, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        // The check is on the full relative path, so plugins/Patch_X/sub/data.json matches while a
        // data.json at the root does not.
        if (relativePath.StartsWith("plugins/Patch_", StringComparison.OrdinalIgnoreCase))
        {
            if (file.EndsWith(".csv", StringComparison.OrdinalIgnoreCase) ||
                file.EndsWith(".json", StringComparison.OrdinalIgnoreCase) ||
                file.EndsWith(".db", StringComparison.OrdinalIgnoreCase) ||
                file.EndsWith(".sav", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Adds two more names to IsUserStateFile and is used only when deciding which local-only files
    /// to delete.
    /// </summary>
    private static bool IsPreserveFile(string relativePath)
    {
        if (IsUserStateFile(relativePath))
        {
            return true;
        }

        var file = Path.GetFileName(relativePath);

        if (string.IsNullOrEmpty(file))
        {
            return false;
        }

        // Only the last path segment is compared, so a file with this name anywhere in the tree is
        // kept.
        if (file.Equals(Constant.HTTPDBCacheFolderName, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        if (file.Equals(Constant.UpdaterExeName, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Scans only the top level of the download folder. If a file named UpdaterExeName is there, it
    /// is copied into the current directory, overwriting the old one, and the method stops at that
    /// first match.
    /// </summary>
    private void RestoreUserFiles()
    {
        var currentDirectory = Directory.GetCurrentDirectory();
        var userStateFilePaths =
            Directory.GetFiles(updaterDownloaderPath);

        foreach (var filePath in userStateFilePaths)
        {
            var fileName = Path.GetFileName(filePath);

            // Unlike the other name checks here, this comparison is ordinal and case-sensitive.
            if (fileName != Constant.UpdaterExeName)
            {
                continue;
            }

            var destPath = Path.Combine(currentDirectory, fileName);
            File.Copy(filePath, destPath, true);
            return;
        }
    }

    #endregion
}
