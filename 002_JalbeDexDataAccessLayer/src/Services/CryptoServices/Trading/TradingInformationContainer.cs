/*
 * Bundles the order, position and asset collections, the per-pair pending order lists and the
 * combined asset total into one record, so they can be passed around as a single value.
 */
using System.Collections.Concurrent;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading;

public record TradingInformationContainer(
    TradingCollection<Order> Orders,
    TradingCollection<Position> Positions,
    AssetCollection Assets,

    ConcurrentDictionary<CurrencyPair, EnhancedObservableCollection<Order>> PendingOrders,
    CumulativeAsset CumulativeAsset);
