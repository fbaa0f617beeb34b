namespace Updater;

/// <summary>
/// Log message templates of the updater's services.
/// </summary>
public static class Logging
{
    public const string RollingBackProd = "Domain switched, next level routing: {IsNextLevelRouting}";
    public const string RollingBackProdInvalid = "Domain switch ignored within 15 minutes of the last one, next level routing: {IsNextLevelRouting}";
    public const string GeoLocationServiceError = "Geo-location lookup failed: {Message}";
}
