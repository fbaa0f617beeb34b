/*
 * Bundles the API key and proxy configuration lists into one record, whose generated equality
 * compares the two list references rather than their contents.
 */
using System.Collections.Generic;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Proxy;

#nullable disable

namespace JalbeDex.ApplicationCore.Primitives.Records
{
    public record ExchangeCredentials(List<ApiKeyConfigurationModel> ApiKeys, List<ProxyConfigurationModel> Proxies);
}
