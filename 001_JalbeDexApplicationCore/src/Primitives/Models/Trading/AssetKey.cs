/*
 * A record struct, so two keys are equal when exchange, account type and asset name all match.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;

namespace JalbeDex.ApplicationCore.Primitives.Models.Trading;

public record struct AssetKey(CommonExchangeType ExchangeType, CommonAccountType AccountType, string AssetName);
