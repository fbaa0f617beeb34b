/*
 * Receiver of trade data that takes batches of trade responses. It is told the first and last
 * minute timestamps of historical or synced ranges, and minute aggregators are registered with it.
 */
using JalbeDex.ApplicationCore.Primitives.Interfaces.Cluster;
using JalbeDex.ApplicationCore.Primitives.Responses;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook;

public interface IExchangeTradeTicksSubscriber
{
    void RefreshTradeTicks(List<GenericTradeResponse> tradeResponses);

    void OnHistoricalMinutesAdded(long firstMinTs, long lastMinTs);
    void OnCurrentMinutesSynced(long firstMinTs, long lastMinTs);
    void AddMinuteAggregator(IMinuteAggregator minuteAggregator);
}
