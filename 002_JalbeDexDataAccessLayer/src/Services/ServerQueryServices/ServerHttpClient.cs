/*
 * Wraps an injected HttpClient to talk to the server with JSON bodies. PostAsync turns any reply,
 * including one that cannot be parsed, into a LauncherResponse carrying the HTTP status and any
 * returned token. GetAsync simply deserializes the reply body into the requested type.
 */
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Responses.Launcher;
using JalbeDex.ApplicationCore.Services;

namespace JalbeDex.DataAccessLayer.Services.ServerQueryServices;

public class ServerHttpClient : IServerHttpClient
{
	private readonly HttpClient _client;
	private readonly ILogger _logger;

	public ServerHttpClient(HttpClient client, ILogger<ServerHttpClient> logger)
	{
		_client = client;
		_logger = logger;
		_logger.LogInformation("The ServerHttpClient is launched");
	}
	
	/// <summary>
	/// Sends the JSON string as UTF-8 content and reads the whole body as text before parsing.
	/// </summary>
	public async Task<LauncherResponse> PostAsync(string uri, string jsonBody, string? authorizationToken = null)
	{
		var message = new HttpRequestMessage(HttpMethod.Post, uri);
	    var content = new StringContent(jsonBody, Encoding.UTF8, "application/json");
	    message.Content = content;
	    _logger.LogInformation("Trying to POST to the Server: {uri}", uri);
	    
	    // A blank or whitespace token sends no header. Otherwise the value goes out exactly as
	    // given.
	    if (!string.IsNullOrWhiteSpace(authorizationToken))
	    {
	    	message.Headers.Add("Authorization", authorizationToken);
	    }
	    
	    var response = await _client.SendAsync(message);
	    var json = await response.Content.ReadAsStringAsync();
	    _logger.LogInformation("The response from the server is received");

	    LauncherResponse? contentResponse = null;
	    try
	    {
	    	// A body of literal JSON null deserializes to null, so a LauncherResponse carrying an
	    	// error is substituted.
	    	contentResponse = JsonSerializer.Deserialize<LauncherResponse>(json) ?? 
    				  	new LauncherResponse { Error = "Server returned null content" };
		    contentResponse.StatusCode = response.StatusCode;
	    }
	    catch (Exception)
	    {
		    _logger.LogInformation("Could not Deserialize the server response. Path: {uri}", uri);
	    }
	    finally
	    {
		    // Reached with null when Deserialize threw, so unparseable bodies still yield a
		    // response with the status code.
		    if (contentResponse is null)
		    {
			    contentResponse = new LauncherResponse { Error = "Server returned null content" };
			    contentResponse.StatusCode = response.StatusCode;
		    }
	    }

	    // Takes the second space-separated part of the first value, so "Bearer abc" gives "abc".
	    if (response.Headers.TryGetValues("Authorization", out var headerValues))
	    {
	    	var token = 
	    		headerValues is not null ?
	    		headerValues.FirstOrDefault()?.Split(" ")[1] :
	    		null;
	    	
	    	contentResponse.Authorization = token;
	    }
	    
	    return contentResponse;
	}

	/// <summary>
	/// The status code is not checked. Any body is deserialized into T, and invalid JSON throws to
	/// the caller.
	/// </summary>
	public async Task<T?> GetAsync<T>(string uri)
	{
		_logger.LogInformation("Trying to GET response from server : {uri}", uri);
		var response = await _client.GetAsync(uri);
		var json = await response.Content.ReadAsStringAsync();
		_logger.LogInformation("The response from the request {json}", json);
		
		var content = JsonSerializer.Deserialize<T>(json);
		
		return content;
	}
}
