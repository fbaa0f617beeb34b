/*
 * Indexes the injected IHeatmapService instances first by exchange and then by market, so callers
 * can fetch the one service for a pair. The constructor builds this two-level lookup once, and Get
 * only reads it.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Services;

namespace JalbeDex.DataAccessLayer.Factories;

public sealed class HeatmapServiceFactory : IHeatmapServiceFactory
{
    private readonly Dictionary<CommonExchangeType, Dictionary<MarketType, IHeatmapService>> _services;

    public HeatmapServiceFactory(IEnumerable<IHeatmapService> services)
    {
        _services = new Dictionary<CommonExchangeType, Dictionary<MarketType, IHeatmapService>>();

        foreach (var service in services)
        {
            // The inner market map is created the first time an exchange is seen and is then
            // reused for that exchange's other markets.
            if (!_services.TryGetValue(service.ServiceExchange, out var marketDict))
            {
                marketDict = new Dictionary<MarketType, IHeatmapService>();
                _services[service.ServiceExchange] = marketDict;
            }

            // Indexer assignment means that a later service with the same exchange and market
            // replaces the earlier one instead of throwing.
            marketDict[service.ServiceMarket] = service;
        }
    }

    public IHeatmapService Get(CommonExchangeType exchange, MarketType market)
    {
        if (!_services.TryGetValue(exchange, out var marketDict))
        {
            // Lists the registered exchanges so a missing registration is easy to diagnose; an
            // unknown market for a known exchange fails with a separate message below.
            throw new NotSupportedException(
                $"Exchange '{exchange}' not registered. Available: {string.Join(", ", _services.Keys)}");
        }

        if (!marketDict.TryGetValue(market, out var service))
        {
            throw new NotSupportedException(
                $"Market '{market}' not supported for exchange '{exchange}'. ");
        }

        return service;
    }
}
