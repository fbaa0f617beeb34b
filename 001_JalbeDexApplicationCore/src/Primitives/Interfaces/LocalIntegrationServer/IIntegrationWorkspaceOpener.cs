using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.LocalIntegrationServer;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.LocalIntegrationServer;

// Opens a Workspace hosting Chart + Watchlist + Cerberus for a single instrument.
public interface IIntegrationWorkspaceOpener
{
    /// <summary>
    /// Returns a result object rather than throwing; linkingType null means the windows are not
    /// linked.
    /// </summary>
    IntegrationWorkspaceResult TryOpenInstrumentSet(
        CommonExchangeType exchange,
        MarketType marketType,
        string symbol,
        LinkType? linkingType);

    // Opens a workspace containing an Aggregated chart + Watchlist + Cerberus for the instrument.
    IntegrationWorkspaceResult TryOpenAggregatedInstrumentSet(
        CommonExchangeType exchange,
        MarketType marketType,
        string symbol,
        string title);
}
