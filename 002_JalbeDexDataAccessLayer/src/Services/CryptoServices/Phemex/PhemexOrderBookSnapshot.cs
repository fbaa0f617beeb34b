/*
 * Holds one order book message for a symbol, with its sequence, timestamp, snapshot flag and bid
 * and ask levels.
 */
using System.Collections.Generic;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Phemex;

/// <summary>
/// Record equality compares Bids and Asks through the lists' own Equals, not element by element.
/// </summary>
public sealed record PhemexOrderBookSnapshot(
    string Symbol,
    long Sequence,
    long TimestampUnixNs,
    bool IsSnapshot,
    IReadOnlyList<PhemexOrderBookLevel> Bids,
    IReadOnlyList<PhemexOrderBookLevel> Asks);
