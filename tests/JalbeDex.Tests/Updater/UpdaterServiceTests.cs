using JalbeDex.ServerStandIn;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Updater;
using Updater.Extensions;
using Updater.HttpUtilities;
using Updater.Services;
using Xunit;

namespace JalbeDex.Tests.Updater;

/// <summary>
/// The server stand-in on a free loopback port, reached through the updater's own setting; one for the
/// collection, since the updater reads its setting once. The tests change the process's current
/// directory (the updater works in it), so they run apart from the others.
/// </summary>
public sealed class UpdateServerFixture : IAsyncLifetime
{
    public string BuildFolder { get; } = Directory.CreateTempSubdirectory("jalbedex-build").FullName;
    private WebApplication? _server;

    public async Task InitializeAsync()
    {
        // Port 0 lets the system pick a free port. The address actually bound is read from Urls
        // after the start.
        _server = StandInServer.Build(["--urls", "http://127.0.0.1:0", "--BuildFolder", BuildFolder]);
        await _server.StartAsync();
        // Set once for the whole collection, since the updater reads the setting only once.
        Environment.SetEnvironmentVariable(Constants.ServerSetting, _server.Urls.First());
    }

    public async Task DisposeAsync()
    {
        await _server!.DisposeAsync();
        Directory.Delete(BuildFolder, true);
    }
}

/// <summary>
/// No parallel runs, because the tests change the process-wide current directory and environment.
/// </summary>
[CollectionDefinition(nameof(UpdaterCollection), DisableParallelization = true)]
public class UpdaterCollection : ICollectionFixture<UpdateServerFixture>;

[Collection(nameof(UpdaterCollection))]
public class UpdaterServiceTests
{
    /// <summary>
    /// The script writes its arguments to started.txt beside itself. This shows that a program was
    /// started and with what.
    /// </summary>
    private const string StartScript = "#!/bin/sh\necho \"$@\" > \"$(dirname \"$0\")/started.txt\"\n";
    private readonly UpdateServerFixture _server;

    public UpdaterServiceTests(UpdateServerFixture server)
    {
        _server = server;
    }

    [Fact]
    public async Task Changed_files_are_downloaded_and_unpacked_local_only_files_deleted_user_state_kept()
    {
        // data/a.txt is the same on both sides and must not be downloaded. old.txt exists only
        // locally and must be deleted. Patch_1.json is user state and must survive.
        Fill(_server.BuildFolder, ("JalbeDex.Presentation.exe", "app v2"), ("data/a.txt", "same"), ("plugins/x.dll", "new"));
        var install = Directory.CreateTempSubdirectory("jalbedex-install").FullName;
        // The updater's own file is the script, so its start arguments land in started.txt.
        Fill(install, ("JalbeDex.Presentation.exe", "app v1"), ("data/a.txt", "same"), ("old.txt", "old"),
             ("plugins/Patch_1.json", "{}"), (Constant.UpdaterExeName, StartScript));

        await RunUpdater(install);

        var download = Path.Combine(install, Constant.UpdaterDownloaderName);
        Assert.Equal("app v2", File.ReadAllText(Path.Combine(download, "JalbeDex.Presentation.exe")));
        Assert.True(File.Exists(Path.Combine(download, "plugins/x.dll")));
        Assert.False(File.Exists(Path.Combine(download, "data/a.txt")));
        Assert.False(File.Exists(Path.Combine(install, "old.txt")));
        Assert.True(File.Exists(Path.Combine(install, "plugins/Patch_1.json")));
        var saved = new ManifestYamlParser().Deserialize(File.ReadAllText(Path.Combine(install, Constant.ManifestFileName)));
        // The saved manifest lists the build's files only. Ordinal ordering keeps the comparison
        // independent of culture.
        Assert.Equal(["JalbeDex.Presentation.exe", "data/a.txt", "plugins/x.dll"], saved.Keys.Order(StringComparer.Ordinal));
        // The updater program is started with the download folder among its arguments.
        Assert.Contains(Constant.UpdaterDownloaderName, await WaitForStart(install));
        Directory.Delete(install, true);
    }

    [Fact]
    public async Task An_up_to_date_install_starts_the_app_with_the_argument_the_app_accepts()
    {
        Fill(_server.BuildFolder, ("JalbeDex.Presentation.exe", StartScript));
        var install = Directory.CreateTempSubdirectory("jalbedex-install").FullName;
        Fill(install, ("JalbeDex.Presentation.exe", StartScript));

        await RunUpdater(install);

        // Nothing changed, so the app is started with --checked alone.
        Assert.Equal("--checked", (await WaitForStart(install)).Trim());
        Directory.Delete(install, true);
    }

    /// <summary>
    /// Registers the updater's services as its App does and runs its job in the install folder.
    /// </summary>
    private static async Task RunUpdater(string install)
    {
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddSingleton<ManifestYamlParser>();
        services.AddSingleton<DomainManager>();
        services.AddHttpClient<GeoLocationService>();
        services.AddTransient<DomainSwitchHandler>();
        services.AddDomainChangableAndResilientHttpClient<UpdaterService>(Constants.PrimaryDomainRest);
        await using var provider = services.BuildServiceProvider();

        var previous = Environment.CurrentDirectory;
        // The updater works in the current directory, so it is switched to the install folder.
        Environment.CurrentDirectory = install;
        try
        {
            await provider.GetRequiredService<UpdaterService>().UpdateClient(_ => { });
        }
        finally
        {
            // Restored in finally. Otherwise a failure would leave later tests in a folder that
            // gets deleted.
            Environment.CurrentDirectory = previous;
        }
    }

    private static void Fill(string folder, params (string Path, string Text)[] files)
    {
        // Empties the folder first, since the build folder is shared by every test in the
        // collection.
        foreach (var entry in new DirectoryInfo(folder).EnumerateFileSystemInfos())
        {
            if (entry is DirectoryInfo directory) directory.Delete(true); else entry.Delete();
        }
        foreach (var (path, text) in files)
        {
            var file = Path.Combine(folder, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file)!);
            File.WriteAllText(file, text);
            // Scripts get the execute bit so they can be started. SetUnixFileMode throws on
            // Windows, so these tests need a Unix system.
            if (text.StartsWith("#!"))
                File.SetUnixFileMode(file, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        }
    }

    /// <summary>
    /// The arguments the started program (a script standing for it) wrote.
    /// </summary>
    private static async Task<string> WaitForStart(string install)
    {
        var started = Path.Combine(install, "started.txt");
        // Up to 50 × 100 ms = 5 s for the file to appear, then 100 ms more for the script to
        // finish writing it.
        for (var i = 0; i < 50 && !File.Exists(started); i++)
            await Task.Delay(100);
        await Task.Delay(100);
        return File.ReadAllText(started);
    }
}
