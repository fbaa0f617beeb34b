/*
 * Models a watchlist configuration as JSON: named presets plus groups of pairs. A pair is
 * identified by symbol, exchange and market type. A pairs set names only an exchange and a market
 * type. Each preset keeps banned pairs, enabled and filtering sets, visible columns, a filtering
 * mode, filters and a sort-by-flag switch. The list and string members have no defaults, so an
 * absent key leaves them null.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Enums.Watchlist;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects;

public class WatchlistPairsConfigurationDTO
{
    [JsonPropertyName("presets")]
    public List<WatchlistPresetDTO> Presets { get; set; }

    [JsonPropertyName("groups")]
    public List<WatchlistGroupDTO> Groups { get; set; }
}

public class WatchlistPresetDTO
{
    [JsonPropertyName("guid")]
    public Guid Guid { get; set; }

    [JsonPropertyName("preset_name")]
    public string PresetName { get; set; }

    [JsonPropertyName("banned_watchlist_pairs")]
    public List<WatchlistPairDTO> BannedWatchlistPairs { get; set; }

    /// <summary>
    /// The C# name differs from the JSON key. Renaming the property keeps the wire format, but
    /// editing the attribute breaks existing stored JSON.
    /// </summary>
    [JsonPropertyName("watchlist_pairs_sets")]
    public List<WatchlistPairsSetDTO> EnabledCurrencyPairsSets { get; set; }

    [JsonPropertyName("watchlist_filtering_pairs_sets")]
    public List<WatchlistPairsSetDTO> FilteringCurrencyPairsSets { get; set; }

    [JsonPropertyName("watchlist_enabled_columns")]
    public List<WatchlistColumn> WatchlistEnabledColumns { get; set; }

    [JsonPropertyName("watchlist_filtering_mode")]
    public WatchlistFilteringMode WatchlistFilteringMode { get; set; }

    [JsonPropertyName("watchlist_filters")]
    public WatchlistFiltersDTO WatchlistFilters { get; set; }

    /// <summary>
    /// This is not nullable, so a preset without this key reads as false.
    /// </summary>
    [JsonPropertyName("watchlist_sort_by_flag_enabled")]
    public bool SortByFlagEnabled { get; set; }
}

public class WatchlistGroupDTO
{
    /// <summary>
    /// Each group has exactly one group type and its own pair list. Nothing here stops two groups
    /// from having the same type.
    /// </summary>
    [JsonPropertyName("watchlist_group")]
    public WatchlistGroupType GroupType { get; set; }

    [JsonPropertyName("watchlist_pairs")]
    public List<WatchlistPairDTO> WatchlistPairs { get; set; }
}

public class WatchlistPairDTO
{
    [JsonPropertyName("symbol")]
    public string Symbol { get; set; }

    [JsonPropertyName("exchange")]
    public CommonExchangeType ExchangeType { get; set; }

    [JsonPropertyName("market_type")]
    public MarketType MarketType { get; set; }
}

/// <summary>
/// This has no symbol, unlike WatchlistPairDTO. It matches on exchange and market type alone.
/// </summary>
public class WatchlistPairsSetDTO
{
    [JsonPropertyName("exchange")]
    public CommonExchangeType ExchangeType { get; set; }

    [JsonPropertyName("market_type")]
    public MarketType MarketType { get; set; }
}
