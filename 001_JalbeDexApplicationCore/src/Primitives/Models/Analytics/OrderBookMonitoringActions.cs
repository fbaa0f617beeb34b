/*
 * Pairs a boolean test over order-book asks and bids with an asynchronous action.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CryptoExchange.Net.Interfaces;
using JalbeDex.ApplicationCore.Primitives.Enums.Analytics;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;

namespace JalbeDex.ApplicationCore.Primitives.Models.Analytics;

/// <summary>
/// Condition takes both sides as one named tuple, while ActionAsync receives the whole order book
/// rather than the two sequences.
/// </summary>
public record OrderBookMonitoringActions(
    Func<(IEnumerable<ISymbolOrderBookEntry> Asks, IEnumerable<ISymbolOrderBookEntry> Bids), bool> Condition,
    Func<ISymbolOrderBook, Task>                                                                  ActionAsync);
