/*
 * Value key combining a currency pair and an interval string, equal when both members match.
 */
using JalbeDex.ApplicationCore.Primitives.Models.Chart;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Base;

internal readonly record struct CurrencyPairKey(JalbeDex.ApplicationCore.Primitives.Models.Chart.CurrencyPair CurrencyPair, string Interval);
