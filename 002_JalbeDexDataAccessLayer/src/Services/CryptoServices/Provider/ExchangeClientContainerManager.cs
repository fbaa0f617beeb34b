/*
 * Defines the value key, a client variant plus an exchange environment, that each exchange
 * container's Create receives.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;

public partial class ExchangeClientContainerManager
{
    public record struct VariantEnvironmentKey(ExchangeClientVariant Variant, ExchangeEnvironment Environment);
}
