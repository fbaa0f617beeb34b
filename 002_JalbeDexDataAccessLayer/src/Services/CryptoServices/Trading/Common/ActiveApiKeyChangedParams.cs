/*
 * Carries the exchange type together with the newly active API key configuration for that
 * exchange.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;

public record ActiveApiKeyChangedParams(
    CommonExchangeType ExchangeType,
    ApiKeyConfigurationModel NewApiKey);
