using System.Collections.Concurrent;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Primitives.Models.Screener;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.Screener;

/// <summary>
/// Represents a pair of bids and asks associated with a screener.
/// </summary>
public record ScreenerBidsAsks(
    ConcurrentDictionary<ScreenerKey, ScreenerUpdate> Bids,
    ConcurrentDictionary<ScreenerKey, ScreenerUpdate> Asks);
