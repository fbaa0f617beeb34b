/*
 * Keeps a per-market minimal volume for the heatmap pair bar in a dictionary, with every read and
 * write made under one lock. SetMinimalVolume treats zero or negative input as "no filter" and
 * removes the entry, and it raises ConfigurationAreaChanged only when something actually changed.
 * Load and Reset replace the whole map with the event switched off, then switch it back on
 * afterwards. Save writes out only the positive values.
 */
namespace JalbeDex.ApplicationCore.Configurations.Chart
{
    using System.Collections.Generic;
    using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;
    using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
    using JalbeDex.ApplicationCore.Primitives.Interfaces.Save;
    using JalbeDex.ApplicationCore.Primitives.Records;

    /// <summary>
    /// Holds minimal chart-volume filters per market for the heatmap pair bar,
    /// stored per <see cref="CurrencyPairKey"/>.
    /// </summary>
    public class ChartHeatmapPairFiltersConfiguration : IChartHeatmapPairFiltersConfigurationSavable
    {
        /// <summary>Per-market minimal volume; keyed by <see cref="CurrencyPairKey"/>.</summary>
        private readonly Dictionary<CurrencyPairKey, decimal> minimalVolumes = new();
        /// <summary>
        /// Guards minimalVolumes for every access. The change event is raised after this lock has
        /// been released.
        /// </summary>
        private readonly System.Threading.Lock cfgLock = new();
        /// <summary>
        /// While this is false, RaiseConfigurationAreaChangedIfInitialized does nothing. Load and
        /// Reset set it to true at their end, even if InitConfigurationAreaChanged was never
        /// called.
        /// </summary>
        private bool isAreaChangedEventInitialized;

        /// <inheritdoc/>
        public bool TryGetMinimalVolume(CurrencyPairKey key, out decimal value)
        {
            using var _ = this.cfgLock.EnterScope();
            // Keys must match exactly. Load lowercases symbols and SetMinimalVolume does not, so
            // lookups for loaded entries need lowercase symbols.
            return this.minimalVolumes.TryGetValue(key, out value);
        }

        /// <inheritdoc/>
        public decimal GetMinimalVolumeOrDefault(CurrencyPairKey key, decimal defaultValue)
        {
            using var _ = this.cfgLock.EnterScope();
            return this.minimalVolumes.TryGetValue(key, out var v) ? v : defaultValue;
        }

        /// <inheritdoc/>
        public void SetMinimalVolume(CurrencyPairKey key, decimal value)
        {
            // Negative input counts as zero. For example, -5 becomes 0 and so removes the entry.
            var clamped = value > 0 ? value : 0M;
            using (this.cfgLock.EnterScope())
            {
                if (clamped == 0)
                {
                    // Removing a key that is absent changes nothing, so the method returns without
                    // raising the event.
                    if (!this.minimalVolumes.Remove(key))
                    {
                        return;
                    }
                }
                else
                {
                    // Setting the value already stored is a no-op with no event.
                    if (this.minimalVolumes.TryGetValue(key, out var existing) && existing == clamped)
                    {
                        return;
                    }

                    this.minimalVolumes[key] = clamped;
                }
            }

            // Raised outside the lock, so handlers can call back into this object without
            // deadlocking on cfgLock.
            this.RaiseConfigurationAreaChangedIfInitialized();
        }

        /// <inheritdoc/>
        public SavableConfigurationType ConfigurationAreaType => SavableConfigurationType.ChartHeatmapPairFilters;

        /// <inheritdoc/>
        public event EventHandler<SavableConfigurationType>? ConfigurationAreaChanged;

        /// <inheritdoc/>
        public void InitConfigurationAreaChanged() => this.isAreaChangedEventInitialized = true;

        private void RaiseConfigurationAreaChangedIfInitialized()
        {
            if (this.isAreaChangedEventInitialized)
            {
                this.ConfigurationAreaChanged?.Invoke(this, this.ConfigurationAreaType);
            }
        }

        /// <inheritdoc/>
        public void Load(ChartHeatmapPairFiltersConfigurationDTO? dto)
        {
            // Turns off the change event so that rebuilding the map does not report a change. Load
            // itself never raises the event.
            this.isAreaChangedEventInitialized = false;
            try
            {
                using (this.cfgLock.EnterScope())
                {
                    this.minimalVolumes.Clear();
                    // A null dto or null Pairs leaves the map empty, because it was cleared just
                    // above.
                    if (dto?.Pairs is null)
                    {
                        return;
                    }

                    foreach (var p in dto.Pairs)
                    {
                        // Entries with a null or empty symbol are dropped.
                        if (string.IsNullOrEmpty(p.Symbol))
                        {
                            continue;
                        }

                        // Normalize symbols to lowercase when building the key.
                        var key = new CurrencyPairKey(p.Symbol.ToLowerInvariant(), p.ExchangeType, p.MarketType);
                        // Later duplicates overwrite earlier ones, including symbols that differ
                        // only in case. Non-positive volumes are stored as 0 here, whereas
                        // SetMinimalVolume would remove them.
                        this.minimalVolumes[key] = p.MinimalVolume > 0 ? p.MinimalVolume : 0M;
                    }
                }
            }
            finally
            {
                this.isAreaChangedEventInitialized = true;
            }
        }

        /// <inheritdoc/>
        public ChartHeatmapPairFiltersConfigurationDTO Save()
        {
            var dto = new ChartHeatmapPairFiltersConfigurationDTO();
            using (this.cfgLock.EnterScope())
            {
                foreach (var kvp in this.minimalVolumes)
                {
                    // Zero entries, which only Load can create, are not written out. A save
                    // followed by a load therefore drops them.
                    if (kvp.Value <= 0)
                    {
                        continue;
                    }

                    dto.Pairs.Add(new ChartHeatmapPairFilterDTO
                    {
                        Symbol = kvp.Key.Symbol,
                        ExchangeType = kvp.Key.ExchangeType,
                        MarketType = kvp.Key.MarketType,
                        MinimalVolume = kvp.Value
                    });
                }
            }

            return dto;
        }

        /// <inheritdoc/>
        public void Reset()
        {
            // Clears without raising the event, then re-enables it.
            this.isAreaChangedEventInitialized = false;
            using (this.cfgLock.EnterScope())
            {
                this.minimalVolumes.Clear();
            }

            this.isAreaChangedEventInitialized = true;
        }
    }
}
