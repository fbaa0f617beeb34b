/*
 * Wraps a remote HTTP service for creating, removing and listing levels, linking accounts and
 * reading status, with each method sending one request through the injected HttpClient. POST
 * methods serialize their argument as JSON with default serializer options, so property names keep
 * their declared casing. Failures are reported in three ways: StartCerberus throws, the remove and
 * connect calls return an error string that is empty on success, and the two GET methods return a
 * tuple of result and message. No state is shared between calls apart from the client and the
 * options field, so calls may come in any order.
 */
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Models.Cerberus;
using JalbeDex.ApplicationCore.Services;

namespace JalbeDex.DataAccessLayer.Services.CerberusService;

public class CerberusService : ICerberusService
{
    private readonly HttpClient _httpClient;
    private readonly ILogger _logger;

    /// <summary>
    /// Web defaults read camelCase names, and the two GET methods use these options when reading
    /// responses.
    /// </summary>
    private readonly JsonSerializerOptions _jsonOptions = new(JsonSerializerDefaults.Web)
        { PropertyNameCaseInsensitive = true };

    public CerberusService(HttpClient httpClient, ILogger<CerberusStatus> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    /// <summary>
    /// Returns the created level parsed from the response body, or throws on any failure.
    /// </summary>
    public async Task<CerberusCreatedLevel> StartCerberus(CerberusLevel cerberusLevel)
    {
        //Serialize
        var buffer = new StringContent(JsonSerializer.Serialize(cerberusLevel), Encoding.UTF8,
            StaticStrings.CerberusApplicationJson);
        //Send
        var request = await _httpClient.PostAsync(StaticStrings.CerberusAddCerberusLevel, buffer);
        // Unlike the other calls, the response body is read here and put into the exception
        // message together with the status code.
        if (!request.IsSuccessStatusCode)
        {
            string error;
            error = await request.Content.ReadAsStringAsync();
            
            throw new Exception(
                $"Cerberus service is not available. Status code: {request.StatusCode}, Message: {error}");
        }

        var stream = await request.Content.ReadAsStreamAsync();
        // A fresh options object is built here, so the shared web options are not used for this
        // response.
        var resultObj = await JsonSerializer.DeserializeAsync<CerberusCreatedLevel>(stream,
            new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        // A body of JSON null parses to null, which is turned into an exception rather than
        // returned.
        if (resultObj is not null) return resultObj;
        throw new Exception("Cerberus service is not available");
    }

    /// <summary>
    /// An empty string means success; any other value is an error message for the caller.
    /// </summary>
    public async Task<string> StopCerberus(CerberusDeleteLevel cerberusDeleteLevel)
    {
        var buffer = new StringContent(JsonSerializer.Serialize(cerberusDeleteLevel), Encoding.UTF8,
            StaticStrings.CerberusApplicationJson);
        var request = await _httpClient.PostAsync(StaticStrings.CerberusRemoveCerberusLevel, buffer);
        if (!request.IsSuccessStatusCode)
        {
            string error;
            // Status 500 maps to the shared server-error message, and every other failing status
            // maps to one fixed text; the response body is never read.
            error = request.StatusCode == System.Net.HttpStatusCode.InternalServerError
                ? StaticStrings.CerberusInternalServerError
                : "Cerberus request failed";
            
            return error;
        }
        return string.Empty;
    }

    /// <summary>
    /// Follows the same success and error contract as StopCerberus, using a different endpoint and
    /// payload.
    /// </summary>
    public async Task<string> StopAllCerberusForPair(CerberusDeleteAllLevels cerberusDeleteAllLevel)
    {
        var buffer = new StringContent(JsonSerializer.Serialize(cerberusDeleteAllLevel), Encoding.UTF8,
            StaticStrings.CerberusApplicationJson);
        var request = await _httpClient.PostAsync(StaticStrings.CerberusRemoveAllCerberus, buffer);
        if (!request.IsSuccessStatusCode)
        {
            string error;
            error = request.StatusCode == System.Net.HttpStatusCode.InternalServerError
                ? StaticStrings.CerberusInternalServerError
                : "Cerberus request failed";
            
            return error;
        }
        return string.Empty;
    }

    public async Task<(List<CerberusCreatedLevel>? createdLevels, string? ErrorMessage)> GetLevels()
    {
        try
        {
            var request = await _httpClient.GetAsync(StaticStrings.CerberusAllLevels);
            if (!request.IsSuccessStatusCode)
            {
                string error;
                error = request.StatusCode == System.Net.HttpStatusCode.InternalServerError
                    ? StaticStrings.CerberusInternalServerError
                    : $"Unexpected status code: {(int)request.StatusCode}";
                // For example, a 404 yields (null, "Unexpected status code: 404").
                return (null, error);
            }

            // On success the message is an empty string rather than null, so callers must test for
            // emptiness.
            return ((await request.Content.ReadFromJsonAsync<List<CerberusCreatedLevel>>(_jsonOptions))!,string.Empty);
        }
        catch (Exception ex)
        {
            // Network and parsing exceptions are caught and returned as the message, so this
            // method does not throw for them.
            return  (null, ex.Message);    
        }
    }
    

    /// <summary>
    /// An empty string means the accounts were linked; otherwise the value describes the failure.
    /// </summary>
    public async Task<string> ConnectAccounts(CerberusConnect connect)
    {
        var buffer = new StringContent(JsonSerializer.Serialize(connect), Encoding.UTF8,
            StaticStrings.CerberusApplicationJson);
        var request = await _httpClient.PostAsync(StaticStrings.CerberusConnectAccounts, buffer);
        if (!request.IsSuccessStatusCode)
        {
            string error;
            error = request.StatusCode == System.Net.HttpStatusCode.InternalServerError
                ? StaticStrings.CerberusInternalServerError
                : "Cerberus request failed";
            
            return error;
        }

        return string.Empty;
    }

    public async Task<(CerberusStatus? statuses, string? ErrorMessage)> GetStatus()
    {
        try
        {
            var request = await _httpClient.GetAsync(StaticStrings.CerberusGetStatus);
            if (!request.IsSuccessStatusCode)
            {
                var error = request.StatusCode == System.Net.HttpStatusCode.InternalServerError
                    ? StaticStrings.CerberusInternalServerError
                    : $"Unexpected status code: {(int)request.StatusCode}";
                // The status code is sent back as a number in the message; a 500 uses the shared
                // server-error text instead.
                return (null, error);
            }

            return ((await request.Content.ReadFromJsonAsync<CerberusStatus>(_jsonOptions))!, string.Empty);
        }
        catch (Exception ex)
        {
            // Exceptions are caught here in the same way as in GetLevels.
            return (null, ex.Message);
        }
    }
}
