/*
 * Credentials area: it loads and saves an ExchangeCredentials record and has no Reset member.
 */
using JalbeDex.ApplicationCore.Primitives.Records;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Save
{
    public interface ICredentialsConfigurationSavable : IConfigurationSavableBase
    {
        void Load(ExchangeCredentials exchangeCredentials);
        ExchangeCredentials Save();
    }
}
