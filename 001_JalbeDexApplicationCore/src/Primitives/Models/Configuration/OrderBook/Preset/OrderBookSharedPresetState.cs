/*
 * Holds one shared order book preset, identified by a Guid: its name, volume settings, optional
 * tick-sum period, cluster interval and dollar mode, plus fiat overrides for each quantity type.
 * The scalar properties raise change notifications through the base class's SetProperty. Fiat
 * overrides are kept in a dictionary that starts with a null entry for each catalog key, and
 * changes to them are reported through FiatOverrideChanged.
 */
using System;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Volume;
using JalbeDex.ApplicationCore.Utilities;

namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Preset
{
    public sealed class OrderBookSharedPresetState : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Fixed at construction; there is no setter.
        /// </summary>
        private readonly Guid _guid;
        public Guid Guid => _guid;

        private string _name = string.Empty;

        public string Name
        {
            get => GetProperty(ref _name);
            set => SetProperty(ref _name, value);
        }

        // --- Child Settings Objects ---
        private readonly OrderBookVolumeSettings _volumeSettings = new();

        // --- Single Value Properties ---

        public OrderBookVolumeSettings VolumeSettings => _volumeSettings;
        private int? _tickSumPeriod;

        public int? TickSumPeriod
        {
            get => _tickSumPeriod;
            set => SetProperty(ref _tickSumPeriod, value);
        }

        private int? _clusterTimeIntervalMinutes;

        public int? ClusterTimeIntervalMinutes
        {
            get => _clusterTimeIntervalMinutes;
            set => SetProperty(ref _clusterTimeIntervalMinutes, value);
        }

        private bool? _useDollarMode;

        public bool? UseDollarMode
        {
            get => _useDollarMode;
            set => SetProperty(ref _useDollarMode, value);
        }

        // Fiat overrides (variable key set defined by OrderBookDefaultsFields)
        private readonly System.Collections.Generic.Dictionary<TradingQuantityType, decimal?> _fiatOverrides = new();

        /// <summary>
        /// Called when a specific fiat override changes.
        /// </summary>
        public event Action<TradingQuantityType>? FiatOverrideChanged;

        public OrderBookSharedPresetState(Guid guid)
        {
            _guid = guid;

            // Keys come from the static OrderBookDefaultsFields catalog.
            foreach (var type in OrderBookDefaultsFields.TradeQuantities)
            {
                // Seeding null entries makes FiatOverrides list every catalog type even before any
                // override is set.
                _fiatOverrides[type] = null;
            }
        }

        /// <returns>значение override или null если не задано и использовать общий</returns>
        public decimal? GetFiatOverride(TradingQuantityType type)
        {
            // An unknown type and an unset override both give null.
            return _fiatOverrides.TryGetValue(type, out var value) ? value : null;
        }

        /// <summary>
        /// Sets an override. No-op when value hasn't changed.
        /// </summary>
        public bool TrySetFiatOverride(TradingQuantityType type, decimal? value)
        {
            var current = GetFiatOverride(type);

            // Nullable decimal equality compares values, so storing 1.00m over 1.0m counts as
            // unchanged and returns false; null over null also returns false.
            if (current == value)
                return false;

            // A type outside the catalog is added here.
            _fiatOverrides[type] = value;
            // Raised after the store, so handlers that call GetFiatOverride see the new value.
            FiatOverrideChanged?.Invoke(type);
            return true;
        }

        /// <summary>
        /// A read-only view of the live dictionary, so it reflects later sets.
        /// </summary>
        public System.Collections.Generic.IReadOnlyDictionary<TradingQuantityType, decimal?> FiatOverrides => _fiatOverrides;
    }
}
