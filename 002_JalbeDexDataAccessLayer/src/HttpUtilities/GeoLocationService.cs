/*
 * Decides whether the host appears to be in a restricted country by querying two geolocation
 * endpoints at once. It takes the first endpoint that yields a country code. Each check downloads
 * JSON, reads the code from a property chosen by the URL, and compares it with a fixed set of four
 * codes. The first usable answer cancels the other request and is stored for
 * IsInRestrictedAreasCached.
 */
namespace JalbeDex.DataAccessLayer.HttpUtilities;

public class GeoLocationService
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<GeoLocationService> _logger;
    /// <summary>
    /// Stays false until a check gives an answer, so false can mean either not restricted or not
    /// yet checked.
    /// </summary>
    private bool _cached;

    private readonly string[] _endpoints = [a.vk.걝걚(), a.vk.걝겟()];

    public GeoLocationService(HttpClient httpClient, ILogger<GeoLocationService> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public bool IsInRestrictedAreasCached => _cached;

    public async Task<bool> IsInRestrictedAreasAsync()
    {
        using var cts = new CancellationTokenSource();
        var tasks = _endpoints.Select(url => CheckEndpointAsync(url, cts.Token)).ToList();
        // Task.WhenEach yields tasks in completion order, so the fastest endpoint with a usable
        // answer decides the result.
        await foreach (var task in Task.WhenEach(tasks))
        {
            var restricted = await task;
            // Null means that endpoint failed or gave no code, so the loop waits for the other
            // one.
            if (!restricted.HasValue)
                continue;

            // The cancelled request's exception is caught in CheckEndpointAsync and turns into
            // null.
            await cts.CancelAsync();
            _cached = restricted.Value;
            return restricted.Value;
        }

        // Reached when every endpoint returned null; the cached value is left as it was.
        return false;
    }

    private async Task<bool?> CheckEndpointAsync(string url, CancellationToken cancellationToken)
    {
        try
        {
            var response = await _httpClient.GetStringAsync(url, cancellationToken);
            var countryCode = ExtractCountryCode(url, response);

            // Returns null rather than false, so an unreadable reply counts as no answer and not
            // as unrestricted.
            if (string.IsNullOrEmpty(countryCode))
                return null;

            return countryCode == a.vk.걯걑() ||
                   countryCode == a.vk.걯걆() ||
                   countryCode == a.vk.걯걪() ||
                   countryCode == a.vk.걯겎();
        }
        catch (Exception ex)
        {
            // Any network, timeout or cancellation failure is logged and yields null.
            _logger.LogError(a.vk.걯겍(), ex.Message);
            return null;
        }
    }

    private static string? ExtractCountryCode(string url, string json)
    {
        try
        {
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;

            // The URL decides which property holds the country, and the value is upper-cased
            // before it is compared.
            if (url.Contains(a.vk.걝겜()))
            {
                return root.TryGetProperty(a.vk.걝겒(), out var country)
                    ? country.GetString()?.ToUpper()
                    : null;
            }

            if (url.Contains(a.vk.걝걝()))
            {
                return root.TryGetProperty(a.vk.걝걘(), out var countryCode)
                    ? countryCode.GetString()?.ToUpper()
                    : null;
            }

            // An unrecognised URL, a missing property or invalid JSON (caught below) all give
            // null.
            return null;
        }
        catch
        {
            return null;
        }
    }
}
