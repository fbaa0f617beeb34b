/*
 * Queries two geolocation providers in parallel for the caller's country and reports whether it
 * matches one of four restricted country codes. The first provider to return a usable answer
 * decides the result, and the other request is cancelled. Failures and unparseable replies count
 * as no answer, and if neither provider answers the result is false.
 */
using System.Net.Http;
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace Updater.Services;

public class GeoLocationService
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<GeoLocationService> _logger;
    private readonly string[] _providers =
    [   
        Constants.ProviderIpapi,
        Constants.ProviderIpinfo
    ];

    public GeoLocationService(HttpClient httpClient, ILogger<GeoLocationService> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<bool> IsInRestrictedAreasAsync()
    {
        using var cts = new CancellationTokenSource();
        var tasks = _providers.Select(url => GetCountryCodeAsync(url, cts.Token)).ToList();

        // Task.WhenEach yields tasks in completion order, so a slow provider never delays a faster
        // one; a null result just moves on to the next task to finish.
        await foreach (var task in Task.WhenEach(tasks))
        {
            var result = await task;
            if (result.HasValue)
            {
                await cts.CancelAsync();
                return result.Value;
            }
        }

        return false;
    }

    private async Task<bool?> GetCountryCodeAsync(string url, CancellationToken ct)
    {
        try
        {
            var json = await _httpClient.GetStringAsync(url, ct);
            var code = ExtractCountryCode(url, json);
            if (string.IsNullOrEmpty(code)) return null;
            return (code == Constants.CountryIRN || code == Constants.CountryPRK || code == Constants.CountrySYR || code == Constants.CountryCUB);
        }
        catch (Exception ex)
        {
            _logger.LogError(Logging.GeoLocationServiceError, ex.Message);
            return null;
        }
    }

    private static string? ExtractCountryCode(string url, string json)
    {
        try
        {
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;
            
            // Each provider stores the code under its own property name, so the URL picks which
            // one to read; codes are upper-cased before comparison, and a URL matching neither
            // provider yields null.
            if(url.Contains(Constants.ProviderIpapi))
                return root.TryGetProperty(Constants.ProviderIpapiCurrentCode, out var element)? element.GetString()?.ToUpper() : null;

            return url.Contains(Constants.ProviderIpinfo) 
                ? (root.TryGetProperty(Constants.ProviderIpinfoCurrentCode, out var infoElement) ? infoElement.GetString()?.ToUpper() : null) 
                : null;
        }
        catch
        {
            return null;
        }
    }
}
