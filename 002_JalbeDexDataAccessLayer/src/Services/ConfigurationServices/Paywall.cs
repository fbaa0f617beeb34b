/*
 * Grants or withdraws access from the license claim in the user's authorization token. Initialize
 * subscribes to token updates and evaluates the current token once. Each non-empty token is parsed
 * on a thread-pool task, serialized by a semaphore, and the result is assigned to HasAccess, whose
 * setter passes a callback that calls PermissionChanged. AccessDeniedAction opens the system mail
 * handler with a subject from the region check and a body chosen by UI language.
 */
using System.Diagnostics;
using System.IdentityModel.Tokens.Jwt;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Entities;
using JalbeDex.ApplicationCore.Localization.Enums;
using JalbeDex.ApplicationCore.Services;
using JalbeDex.ApplicationCore.Utilities;
using Microsoft.Extensions.Logging;
using JalbeDex.DataAccessLayer.HttpUtilities;

namespace JalbeDex.DataAccessLayer.Services.ConfigurationServices;

public class Paywall : NotifyPropertyChangedBase, IPaywall
{
    private bool _hasAccess;
    private readonly User _user;
    private readonly ILogger<IPaywall> _logger;
    private readonly AppConfiguration _appConfiguration;
    private readonly GeoLocationService _geoLocationService;
    private Action<bool>? _permissionChanged;
    /// <summary>
    /// The third argument is a callback given to SetNotNullableProperty; it forwards the new value
    /// to PermissionChanged.
    /// </summary>
    public bool HasAccess { get => GetProperty(ref _hasAccess); set => SetNotNullableProperty(ref _hasAccess, value, () => PermissionChanged?.Invoke(value)); }
    
    /// <summary>
    /// Lets one token evaluation run at a time, so tokens arriving close together are applied one
    /// after another.
    /// </summary>
    private readonly SemaphoreSlim _semaphore = new(1, 1);

    public Paywall(User user, ILogger<IPaywall> logger, AppConfiguration appConfiguration, GeoLocationService geoLocationService)
    {
        _user = user;
        _logger = logger;
        _appConfiguration = appConfiguration;
        _geoLocationService = geoLocationService;
    }

    public Task Initialize()
    {
        _user.AuthorizationTokenUpdated += OnAuthorizationTokenUpdated;
        
        OnAuthorizationTokenUpdated(_user.AuthorizationToken);
        return Task.CompletedTask;
    }

    private void OnAuthorizationTokenUpdated(string str)
    {
        if (string.IsNullOrEmpty(str)) return;
        // Not awaited, so Initialize returns before access is known and HasAccess keeps its prior
        // value until the task finishes.
        Task.Run(() => ExecutePaywall(str));
    }

    private async Task ExecutePaywall(string token)
    {
        if (string.IsNullOrEmpty(token)) return;
        
        await _semaphore.WaitAsync();
        try
        {
            // First throws when the token has no license claim; the catch logs it and leaves
            // HasAccess unchanged. Example: a claim of pro sets true, while any other value, such
            // as free, sets false.
            var access = new JwtSecurityTokenHandler().ReadJwtToken(token).Claims.First(x => x.Type == "license").Value;
            HasAccess = access is "lite" or "pro";
        }
        catch (Exception e)
        {
            _logger.LogCritical(e, "Error occured during license check");
        }
        finally
        {
            _semaphore.Release();
        }
    }
    
    public void AccessDeniedAction()
    {
        var area = _geoLocationService.IsInRestrictedAreasCached ? "Restricted area" : "US jurisdiction";
        // Languages other than English and Russian fall back to the English text.
        var reason = _appConfiguration.LanguageConfiguration.Language switch
        {
            Language.English => "You have been classified under terms of service",
            Language.Russian => "Вы были классифицированы согласно пользовательскому соглашению",
            _ => "You have been classified under terms of service"
        };

        var url = $"mailto:support@mail.example?subject={area}&body={reason}.";
        // UseShellExecute hands the mailto URI to the system's registered handler instead of
        // starting it as an executable.
        Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
    }

    public Action<bool>? PermissionChanged { get => _permissionChanged; set => _permissionChanged = value; }
}
