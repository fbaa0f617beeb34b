// Stand-in for the product's update server: the manifest and build routes 003's UpdaterService calls,
// served from a folder of build files given by the setting "BuildFolder" (--BuildFolder PATH).
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Serialization;

namespace JalbeDex.ServerStandIn;

public static class UpdateRoutes
{
    public const string BuildFolderSetting = "BuildFolder";

    public static void MapUpdateRoutes(this WebApplication app)
    {
        string? BuildFolder()
        {
            var folder = app.Configuration[BuildFolderSetting];
            return string.IsNullOrEmpty(folder) || !Directory.Exists(folder) ? null : Path.GetFullPath(folder);
        }

        // One "path:HASH" line per file of the build; the hash is the SHA-256 the updater computes.
        app.MapGet("update/manifest", () =>
        {
            var folder = BuildFolder();
            if (folder is null)
                return Results.NotFound();

            var sb = new StringBuilder();
            foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
            {
                sb.Append(RelativePath(folder, file)).Append(':').Append(Hash(file)).Append('\n');
            }
            return Results.Text(sb.ToString());
        });

        // A zip of the requested files, each under its relative path.
        app.MapPost("update/build", (BuildRequest request) =>
        {
            var folder = BuildFolder();
            if (folder is null)
                return Results.NotFound();
            if (request.Files is null || request.Files.Count == 0)
                return Results.BadRequest();

            var memory = new MemoryStream();
            using (var zip = new ZipArchive(memory, ZipArchiveMode.Create, true))
            {
                foreach (var requested in request.Files)
                {
                    var file = Path.GetFullPath(Path.Combine(folder, requested.Path ?? string.Empty));
                    if (!file.StartsWith(folder + Path.DirectorySeparatorChar) || !File.Exists(file))
                        return Results.NotFound();
                    zip.CreateEntryFromFile(file, RelativePath(folder, file));
                }
            }
            memory.Position = 0;
            return Results.File(memory, "application/zip", "build.zip");
        });
    }

    private static string RelativePath(string folder, string file) =>
        Path.GetRelativePath(folder, file).Replace(Path.DirectorySeparatorChar, '/');

    private static string Hash(string file)
    {
        using var stream = File.OpenRead(file);
        return Convert.ToHexString(SHA256.HashData(stream));
    }

    public sealed class BuildRequest
    {
        [JsonPropertyName("files")]
        public List<BuildFile>? Files { get; set; }
    }

    public sealed class BuildFile
    {
        [JsonPropertyName("path")]
        public string? Path { get; set; }
    }
}
