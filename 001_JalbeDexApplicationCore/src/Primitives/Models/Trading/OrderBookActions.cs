/*
 * Pairs the callbacks run on an order book after it syncs and after release.
 */
using System;
using CryptoExchange.Net.Interfaces;

namespace JalbeDex.ApplicationCore.Primitives.Models.Trading;

public record OrderBookActions(Action<ISymbolOrderBook> AfterOrderBookSyncedAction,
    Action<ISymbolOrderBook> AfterOrderBookReleasedAction);
