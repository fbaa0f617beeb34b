using System.Text.Json.Serialization;

namespace Updater.Requests;

/// <summary>
/// Body of the POST to Url.Build: the files whose hash differs from the server manifest.
/// </summary>
public class GetLatestBuildRequest
{
    [JsonPropertyName("files")]
    public List<ManifestFile> Files { get; set; }

    public GetLatestBuildRequest(List<ManifestFile> files)
    {
        Files = files;
    }
}
