/*
 * Declares the lookup that returns a heatmap service for one exchange and market type.
 */
using Microsoft.Extensions.DependencyInjection;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Services;

namespace JalbeDex.DataAccessLayer.Factories;

public interface IHeatmapServiceFactory
{
    IHeatmapService Get(CommonExchangeType exchange, MarketType market);
}
