using System.Net.Http;
using Updater.Services;

namespace Updater.HttpUtilities;

public class DomainSwitchHandler : DelegatingHandler
{
    private readonly DomainManager _domainManager;

    public DomainSwitchHandler(DomainManager domainManager)
    {
        _domainManager = domainManager;
    }

    protected override Task<HttpResponseMessage> SendAsync(
        HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // Runs on every request, so a domain switch takes effect on the next call; only the path
        // and query of the original URI are kept.
        var currentDomain = _domainManager.GetCurrentDomain(true);
        var originalUri = request.RequestUri;
        var newUri = new Uri(currentDomain, originalUri?.PathAndQuery);

        request.RequestUri = newUri;

        return base.SendAsync(request, cancellationToken);
    }
}
