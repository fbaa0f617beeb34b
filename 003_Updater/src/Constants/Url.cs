namespace Updater;

/// <summary>
/// Update server routes, relative to the REST domain the HttpClient is based on.
/// </summary>
public static class Url
{
    /// <summary>
    /// GET: the current build's manifest, one "path:hash" line per file.
    /// </summary>
    public const string Manifest = "update/manifest";
    /// <summary>
    /// POST a GetLatestBuildRequest: a zip of the requested files.
    /// </summary>
    public const string Build = "update/build";
}
