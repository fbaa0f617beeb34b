/*
 * Keeps chart view state in process-wide static ConcurrentDictionary maps keyed by a chart key
 * string, so every chart using the same key sees the same saved state.
 */
using System.Collections.Concurrent;


namespace JalbeDex.Presentation.Controls.Chart.ChartState
{
    /// <summary>
    /// Shared, non‑attached state store for charts.
    /// Stores X range and X/Y view fractions per logical chart key.
    /// </summary>
    public static class ChartViewStateStore
    {
        private static readonly ConcurrentDictionary<string, (double xmin, double xmax)> _xRanges = [];
        private static readonly ConcurrentDictionary<string, XViewState> _xViews = [];
        private static readonly ConcurrentDictionary<string, YViewFracs> _yViewFracs = [];

        /// <summary>
        /// Each save overwrites any earlier value for its key; only X ranges can be removed, and
        /// reads return false when nothing was saved.
        /// </summary>
        public static void SaveXRange(string key, double xmin, double xmax) => _xRanges[key] = (xmin, xmax);
        public static void SaveXView(string key, XViewState state) => _xViews[key] = state;
        /// <summary>
        /// The Y view is kept as top and bottom fractions wrapped in YViewFracs.
        /// </summary>
        public static void SaveYView(string key, double topFrac, double bottomFrac) => _yViewFracs[key] = new YViewFracs(topFrac, bottomFrac);

        public static void ClearXRange(string key) => _xRanges.TryRemove(key, out _);

        public static bool TryGetXRange(string key, out (double xmin, double xmax) xr) => _xRanges.TryGetValue(key, out xr);
        public static bool TryGetXView(string key, out XViewState xv) => _xViews.TryGetValue(key, out xv);
        public static bool TryGetYView(string key, out YViewFracs fracs) => _yViewFracs.TryGetValue(key, out fracs);
    }
}
