/*
 * Combines a currency pair key with an exchange name into one value.
 */
using JalbeDex.ApplicationCore.Primitives.Records;

namespace JalbeDex.DataAccessLayer.AbstractFiles.ExchangeTicker;

/// <summary>
/// As a record struct, two instances are equal when both fields match.
/// </summary>
internal readonly record struct ExchangeTicker(CurrencyPairKey Key, string Exchange);
