/*
 * Bundles, as one immutable record, the settings for building an instrument set: controls layout,
 * currency pair, linking, an optional locked exchange, whether to include a chart and an order
 * book, and where the chart goes.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Application;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;

namespace JalbeDex.Presentation.ViewModels.Main
{
    /// <summary>
    /// Being a record, two specs with equal values compare equal; OrderBookDynamicPrecisionOverride
    /// is null when the caller leaves it out.
    /// </summary>
    public sealed record InstrumentSetSpec(
        ControlsLayoutType ControlsLayoutType,
        CurrencyPair CurrencyPair,
        LinkedModel LinkedModel,
        CommonExchangeType? LockedExchange,
        bool IncludeChart,
        bool IncludeOrderBook,
        ChartPosition ChartPosition,
        decimal? OrderBookDynamicPrecisionOverride = null
    );
}
