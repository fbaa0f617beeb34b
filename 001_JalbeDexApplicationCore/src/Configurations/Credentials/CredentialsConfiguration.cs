/*
 * Holds the API key and proxy collections for the credentials area and raises
 * ConfigurationAreaChanged with the Credentials type whenever either collection changes. Load
 * swaps in new collections built from an ExchangeCredentials record and moves the handler onto
 * them. Save turns the current contents back into a record. The collections set up by the
 * initialisers only raise notifications after InitConfigurationAreaChanged or Load has run.
 */
using System.Collections.Specialized;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Save;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Proxy;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Utilities;

namespace JalbeDex.ApplicationCore.Configurations.Credentials;

public class CredentialsConfiguration : ICredentialsConfigurationSavable
{
    public EnhancedObservableCollection<ApiKeyConfigurationModel> ApiKeys { get; set; } = [];
    public EnhancedObservableCollection<ProxyConfigurationModel> Proxies { get; set; } = [];

    public event EventHandler<SavableConfigurationType>? ConfigurationAreaChanged;
    public SavableConfigurationType ConfigurationAreaType { get; } = SavableConfigurationType.Credentials;

    public void InitConfigurationAreaChanged()
    {
        // Detaching before attaching keeps at most one subscription per collection, so repeated
        // calls never make a single change raise the event twice.
        ApiKeys.CollectionChanged -= CollectionChanged;
        Proxies.CollectionChanged -= CollectionChanged;

        ApiKeys.CollectionChanged += CollectionChanged;
        Proxies.CollectionChanged += CollectionChanged;
    }

    /// <summary>
    /// Every kind of collection change is forwarded, and only the area type is passed on.
    /// </summary>
    private void CollectionChanged(object? sender, NotifyCollectionChangedEventArgs args)
    {
        ConfigurationAreaChanged?.Invoke(this, ConfigurationAreaType);
    }

    public void Load(ExchangeCredentials exchangeCredentials)
    {
        // The old collections are detached before they are replaced, so later edits to them no
        // longer raise this area's event. Replacing the properties raises nothing by itself.
        ApiKeys.CollectionChanged -= CollectionChanged;
        Proxies.CollectionChanged -= CollectionChanged;
        ApiKeys = new EnhancedObservableCollection<ApiKeyConfigurationModel>(exchangeCredentials.ApiKeys);
        Proxies = new EnhancedObservableCollection<ProxyConfigurationModel>(exchangeCredentials.Proxies);

        ApiKeys.CollectionChanged += CollectionChanged;
        Proxies.CollectionChanged += CollectionChanged;
    }

    public ExchangeCredentials Save()
    {
        // ToList builds new lists, so later edits to the collections do not change the returned
        // record's lists.
        return new ExchangeCredentials(
            ApiKeys.ToList(),
            Proxies.ToList()
        );
    }
}
