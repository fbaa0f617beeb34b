/*
 * Bundles a currency pair with a watchlist socket message as one value-equal record struct.
 */
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Watchlist.Socket;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.Watchlist;

/// <summary>
/// Not declared readonly, so both positional properties can be reassigned after construction.
/// </summary>
public record struct MappedWatchlistSocketInternalMessage(
    CurrencyPair CurrencyPair,
    WatchlistSocketInternalMessage Message);
