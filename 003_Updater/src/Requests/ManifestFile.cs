using System.Text.Json.Serialization;

namespace Updater.Requests;

/// <summary>
/// One file of the build, by its path relative to the install folder ("/" separated, as in the manifest).
/// </summary>
public class ManifestFile
{
    [JsonPropertyName("path")]
    public string Path { get; set; }

    public ManifestFile(string path)
    {
        Path = path;
    }
}
