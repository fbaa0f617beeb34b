/*
 * Wraps the profile calls to a backend API through an injected HttpClient and returns either the
 * parsed result or a fixed user-facing error string as a OneOf. Each method serializes its request
 * body as JSON where it has one, sends it, reads the whole response body as text, and deserializes
 * it only on a success status. Failed statuses and every exception caught inside the methods
 * become one of three constant messages, so callers branch on the OneOf rather than on status
 * codes. Only the client is shared, and the methods need no call order.
 */
using System.Text;
using System.Text.Json;
using OneOf;
using JalbeDex.ApplicationCore.Primitives.Models.Profile;
using JalbeDex.ApplicationCore.Primitives.Requests.Profile;
using JalbeDex.ApplicationCore.Primitives.Responses.Profile;
using JalbeDex.ApplicationCore.Services;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.ProfileServices;

public class ProfileService : IProfileService
{
    /// <summary>
    /// Supplied by the caller; the endpoint paths used below are relative, so its base address must
    /// already be set.
    /// </summary>
    private readonly HttpClient _httpClient;

    private const string HttpClientErrorMessage = "Unexpected error occurred, please try again later or contact our technical support.";
    private const string InternalServerErrorMessage = "Internal Server Error, please try again later.";
    private const string NetworkErrorMessage = "Network is unstable, please try again later.";

    public ProfileService(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    public async Task<OneOf<List<Profile>, string>> GetProfiles(GetProfilesRequest request)
    {
        try
        {
            // Default serializer options are used, so property names go out in their C# casing.
            var httpContent = new StringContent(JsonSerializer.Serialize(request), Encoding.UTF8, "application/json");
            var response = await _httpClient.PostAsync(OurRequestsApiEndpoints.CryptoServiceController.GetProfiles, httpContent);
            var responseContent = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                // Default options match names case-sensitively; Deserialize returns null only for
                // a literal JSON null body, which then maps to the generic message.
                var parsedResponse = JsonSerializer.Deserialize<GetProfilesResponse>(responseContent);
                if (parsedResponse != null)
                    return parsedResponse.Profiles;
                
                return HttpClientErrorMessage;
            }
            else
            {
                // The result is discarded: a JSON string body returns the generic message below,
                // and a non-string body throws JsonException, which reaches the general catch and
                // returns the same message.
                _ = JsonSerializer.Deserialize<string>(responseContent);
                return HttpClientErrorMessage;
            }
        }
        catch (HttpRequestException)
        {
            return NetworkErrorMessage;
        }
        catch (Exception)
        {
            return HttpClientErrorMessage;
        }
    }
    
    public async Task<OneOf<Profile, string>> GetCurrentUserProfile()
    {
        try
        {
            var response = await _httpClient.GetAsync(OurRequestsApiEndpoints.AccountsController.GetCurrentUserProfile);
            var responseContent = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                var parsedResponse = JsonSerializer.Deserialize<Profile>(responseContent);
                if (parsedResponse != null)
                    return parsedResponse;
                
                return HttpClientErrorMessage;
            }
            else
            {
                // A 401 gets the generic message; every other failed status, for example 400 or
                // 404, gets the internal server error text.
                if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return HttpClientErrorMessage;
                }

                return InternalServerErrorMessage;
            }
        }
        catch (HttpRequestException)
        {
            return NetworkErrorMessage;
        }
        catch (Exception)
        {
            return HttpClientErrorMessage;
        }
    }

    public async Task<OneOf<bool, string>> DeleteUserProfilePicture()
    {
        try
        {
            // A null content sends the POST with an empty body.
            var response = await _httpClient.PostAsync(OurRequestsApiEndpoints.AccountsController.DeletedUserProfilePicture, null);
            var responseContent = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                // The body read above is ignored on success.
                return true;
            }
            else
            {
                // A 500 whose body is not a JSON string throws here, so it ends with the generic
                // message rather than the internal server error text.
                _ = JsonSerializer.Deserialize<string>(responseContent);

                if (response.StatusCode == System.Net.HttpStatusCode.InternalServerError)
                {
                    return InternalServerErrorMessage;
                }

                return HttpClientErrorMessage;
            }
        }
        catch (HttpRequestException)
        {
            // Transport failures in this method return the generic message, not the network one.
            return HttpClientErrorMessage;
        }
        catch (Exception)
        {
            return HttpClientErrorMessage;
        }
    }
    
    public async Task<OneOf<Profile, string>> EditUserProfile(EditUserProfileRequest request)
    {
        try
        {
            var httpContent = new StringContent(JsonSerializer.Serialize(request), Encoding.UTF8, "application/json");
            var response = await _httpClient.PostAsync(OurRequestsApiEndpoints.AccountsController.EditUserProfile, httpContent);
            var responseContent = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                var parsedResponse = JsonSerializer.Deserialize<Profile>(responseContent);
                if (parsedResponse != null)
                    return parsedResponse;
                
                return HttpClientErrorMessage;
            }
            else
            {
                _ = JsonSerializer.Deserialize<string>(responseContent);

                // Same ordering as above: the string check runs first, so only a 500 with a JSON
                // string body reaches this branch.
                if (response.StatusCode == System.Net.HttpStatusCode.InternalServerError)
                {
                    return InternalServerErrorMessage;
                }

                return HttpClientErrorMessage;
            }
        }
        catch (HttpRequestException)
        {
            return HttpClientErrorMessage;
        }
        catch (Exception)
        {
            return HttpClientErrorMessage;
        }
    }
}
