/*
 * Keeps the crosshairs of every chart showing the same market at one shared position, grouping
 * them by the currency pair's DisplaySymbol. A single process-wide instance holds each symbol's
 * registered crosshairs and the last position sent for it under one lock, so a crosshair
 * registered later starts where the others are. UpdateCrosshair moves every crosshair of the
 * symbol and HideCrosshair hides them; both then raise an event outside the lock. Unregistering
 * drops a symbol's list once it is empty.
 */
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using ScottPlot.Plottables;
using System.Collections.Generic;

namespace JalbeDex.Presentation.Controls.Chart.ChartSync
{
    /// <summary>
    /// Synchronizes crosshair position across all chart instances of the same trading symbol.
    /// Uses currency pair symbol as grouping key so charts for the same market are always 1:1 aligned.
    /// </summary>
    public sealed class CrosshairSynchronizer
    {
        /// <summary>
        /// Lazy with default settings creates the instance once, even when it is first touched from
        /// several threads.
        /// </summary>
        private static readonly Lazy<CrosshairSynchronizer> _instance = new(() => new CrosshairSynchronizer());

        public static CrosshairSynchronizer Instance => _instance.Value;

        /// <summary>
        /// Event raised when crosshair position changes
        /// </summary>
        public event EventHandler<CrosshairChangedEventArgs> CrosshairChanged;

        /// <summary>
        /// Raised with the symbol after HideCrosshair, even when no crosshairs are registered for
        /// it.
        /// </summary>
        public event EventHandler<string> CrosshairsHidden;

        /// <summary>
        /// Gets or sets whether crosshair synchronization is enabled
        /// </summary>
        public bool IsEnabled { get; set; } = true;

        private readonly Dictionary<string, List<Crosshair>> _symbolCrosshairs = [];
        /// <summary>
        /// Last position per symbol. It outlives unregistration, so a chart reopened for the same
        /// symbol picks it up in RegisterCrosshair.
        /// </summary>
        private readonly Dictionary<string, (double X, double Y)> _lastSymbolPosition = [];
        /// <summary>
        /// Guards both dictionaries. The events are raised after the lock is released, so handlers
        /// run without holding it.
        /// </summary>
        private readonly object _syncLock = new();

        private CrosshairSynchronizer() { }

        public void RegisterCrosshair(CurrencyPair currencyPair, Crosshair crosshair)
        {
            if (currencyPair == null || crosshair == null)
                return;

            string symbol = currencyPair.DisplaySymbol;

            lock (_syncLock)
            {
                if (!_symbolCrosshairs.TryGetValue(symbol, out List<Crosshair>? list))
                {
                    list = [];
                    _symbolCrosshairs.Add(symbol, list);
                }

                // Registering the same crosshair twice leaves one entry.
                if (!list.Contains(crosshair))
                    list.Add(crosshair);

                if (_lastSymbolPosition.TryGetValue(symbol, out (double X, double Y) pos))
                {
                    crosshair.X = pos.X;
                    crosshair.Y = pos.Y;
                }
            }
        }

        public void HideCrosshair(CurrencyPair currencyPair)
        {
            if (currencyPair == null)
                return;
            string symbol = currencyPair.DisplaySymbol;
            lock (_syncLock)
            {
                if (_symbolCrosshairs.TryGetValue(symbol, out List<Crosshair>? list))
                {
                    foreach (var cross in list)
                        cross.IsVisible = false;
                }
            }

            CrosshairsHidden?.Invoke(this, symbol);
        }

        public void UnregisterCrosshair(CurrencyPair currencyPair, Crosshair crosshair)
        {
            if (crosshair == null || currencyPair == null)
                return;

            string symbol = currencyPair.DisplaySymbol;

            lock (_syncLock)
            {
                if (_symbolCrosshairs.TryGetValue(symbol, out List<Crosshair>? list))
                {
                    list.Remove(crosshair);
                    if (list.Count == 0)
                        _symbolCrosshairs.Remove(symbol);
                }
            }
        }

        public void UpdateCrosshair(CurrencyPair currencyPair, double x, double y)
        {
            // While disabled, positions are neither stored nor propagated, so later registrations
            // get the position from before disabling.
            if (!IsEnabled) return;
            if (currencyPair == null) return;

            string symbol = currencyPair.DisplaySymbol;

            lock (_syncLock)
            {
                _lastSymbolPosition[symbol] = (x, y);

                if (_symbolCrosshairs.TryGetValue(symbol, out List<Crosshair>? list))
                {
                    foreach (var cross in list)
                    {
                        cross.X = x;
                        cross.Y = y;
                    }
                }
            }

            CrosshairChanged?.Invoke(this, new CrosshairChangedEventArgs(currencyPair, x, y));
        }
    }
}
