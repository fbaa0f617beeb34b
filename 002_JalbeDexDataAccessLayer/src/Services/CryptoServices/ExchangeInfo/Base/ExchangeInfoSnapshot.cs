/*
 * Holds one exchange's loaded info as a sealed record: exchange type, alternative fee asset, main
 * stablecoin and all currency pairs.
 */
using System.Collections.Generic;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Base;

public sealed record ExchangeInfoSnapshot(
    CommonExchangeType ExchangeType,
    string AlternativeFeeAsset,
    string MainStableCoin,
    List<CurrencyPair> All
);
