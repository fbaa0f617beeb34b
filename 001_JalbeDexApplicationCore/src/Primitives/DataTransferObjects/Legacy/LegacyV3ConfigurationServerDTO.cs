/*
 * Reads the version 3 hotkey layout from JSON and rebuilds it as a HotkeyConfigurationDTO with one
 * option per hotkey area. MigrateFromLegacyV3 walks nine fixed areas and pairs each legacy list
 * with the matching combined-action table from LegacyCombinedHotkeyActionMapper. MapLegacyList
 * then expands each legacy entry into one HotkeyDTO for every action that table lists.
 * ConfigurationOptionsMapper.CreateOption wraps each resulting list under the area's OptionType,
 * so the output always has nine options in the order written, even when the legacy data is
 * missing.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Windows.Input;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Utilities.Mappings;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects.Legacy;

public class LegacyV3HotkeyConfigurationDTO
{
    [JsonPropertyName("hotkeys")]
    public LegacyV3HotkeysDTO? Hotkeys { get; set; }

    public HotkeyConfigurationDTO MigrateFromLegacyV3()
    {
        // A missing hotkeys object is treated as one whose lists are all null, so each of the nine
        // areas still produces an option with an empty hotkey list.
        var legacy = Hotkeys ?? new LegacyV3HotkeysDTO();

        var dto = new HotkeyConfigurationDTO();

        // The capacity matches the nine entries added below.
        var options = new List<OptionDTO>(9)
        {
            ConfigurationOptionsMapper.CreateOption(
                MapLegacyList(legacy.GlobalHotkeys,
                    LegacyCombinedHotkeyActionMapper
                        .GetGlobalCombinedHotkeyModels()),
                OptionType.HotkeysGlobal),

            ConfigurationOptionsMapper.CreateOption(
                MapLegacyList(legacy.CommonOrderBookHotkeys,
                    LegacyCombinedHotkeyActionMapper
                        .GetCommonOrderBookCombinedHotkeyModels()),
                OptionType.HotkeysCommonOrderBook),

            ConfigurationOptionsMapper.CreateOption(
                MapLegacyList(legacy.OrderBookHotkeys,
                    LegacyCombinedHotkeyActionMapper
                        .GetOrderBookCombinedHotkeyModels()),
                OptionType.HotkeysOrderBook),

            ConfigurationOptionsMapper.CreateOption(
                MapLegacyList(legacy.TicksClusterHotkeys,
                    LegacyCombinedHotkeyActionMapper
                        .GetTicksClusterCombinedHotkeyModels()),
                OptionType.HotkeysTicksCluster),

            ConfigurationOptionsMapper.CreateOption(
                MapLegacyList(legacy.TradeTicksHotkeys,
                    LegacyCombinedHotkeyActionMapper
                        .GetTradeTicksCombinedHotkeyModels()),
                OptionType.HotkeysTradeTicks),

            ConfigurationOptionsMapper.CreateOption(
                MapLegacyList(legacy.CommonChartHotkeys,
                    LegacyCombinedHotkeyActionMapper
                        .GetCommonChartCombinedHotkeyModels()),
                OptionType.HotkeysCommonChart),

            ConfigurationOptionsMapper.CreateOption(
                MapLegacyList(legacy.ChartHotkeys,
                    LegacyCombinedHotkeyActionMapper
                        .GetChartCombinedHotkeyModels()),
                OptionType.HotkeysChart),

            ConfigurationOptionsMapper.CreateOption(
                MapLegacyList(legacy.ScreenerHotkeys,
                    LegacyCombinedHotkeyActionMapper
                        .GetScreenerMapCombinedHotkeyModels()),
                OptionType.HotkeysScreener),

            ConfigurationOptionsMapper.CreateOption(
                MapLegacyList(legacy.WatchlistHotkeys,
                    LegacyCombinedHotkeyActionMapper
                        .GetWatchlistCombinedHotkeyModels()),
                OptionType.HotkeysWatchlist)
        };

        dto.HotkeylOptions = options;
        return dto;
    }

    /// <summary>
    /// Expands legacy entries through combinedMap. Entries whose action is None, or whose action is
    /// absent from the map, are dropped. An entry whose action maps to two (action, mouse key)
    /// pairs yields two HotkeyDTOs that share its Key and Modifiers.
    /// </summary>
    private static List<HotkeyDTO> MapLegacyList(
            List<LegacyV3HotkeyDTO>? legacyList,
            Dictionary<LegacyCombinedHotkeyAction,(HotkeyAction, MouseKeyType)[]> combinedMap)
    {
        var result = new List<HotkeyDTO>();

        // A null list, meaning the area was absent in the JSON, yields an empty list rather than
        // null.
        if (legacyList == null)
            return result;

        foreach (var legacy in legacyList)
        {
            if (legacy.Action != LegacyCombinedHotkeyAction.None
                    && combinedMap
                        .TryGetValue(legacy.Action,out (HotkeyAction, MouseKeyType)[]? combinedActions))
            {
                // The null-forgiving operator relies on TryGetValue having returned true in the
                // condition above.
                foreach (var (action,mouseKeyType) in combinedActions!)
                {
                    // MouseKey is taken from the table only when the legacy entry has a Key; with
                    // no Key it is null. Null modifiers become an empty collection.
                    result.Add(new HotkeyDTO
                    {
                        Action = action,
                        Key = legacy.Key,
                        MouseKey = legacy.Key != null
                            ? mouseKeyType
                            : null,
                        Modifiers = legacy.Modifiers
                            ?? []
                    });
                }
            }
        }
        return result;
    }
}

/// <summary>
/// JSON shape of the nine legacy hotkey areas; each list is null when its property is absent.
/// </summary>
public class LegacyV3HotkeysDTO
{
    [JsonPropertyName("global_hotkeys")]
    public List<LegacyV3HotkeyDTO>? GlobalHotkeys { get; set; }

    [JsonPropertyName("common_orderbook_hotkeys")]
    public List<LegacyV3HotkeyDTO>? CommonOrderBookHotkeys { get; set; }

    [JsonPropertyName("orderbook_hotkeys")]
    public List<LegacyV3HotkeyDTO>? OrderBookHotkeys { get; set; }

    [JsonPropertyName("ticks_cluster_hotkeys")]
    public List<LegacyV3HotkeyDTO>? TicksClusterHotkeys { get; set; }

    [JsonPropertyName("trade_ticks_hotkeys")]
    public List<LegacyV3HotkeyDTO>? TradeTicksHotkeys { get; set; }

    [JsonPropertyName("chart_hotkeys")]
    public List<LegacyV3HotkeyDTO>? ChartHotkeys { get; set; }

    [JsonPropertyName("common_chart_hotkeys")]
    public List<LegacyV3HotkeyDTO>? CommonChartHotkeys { get; set; }

    [JsonPropertyName("screener_hotkeys")]
    public List<LegacyV3HotkeyDTO>? ScreenerHotkeys { get; set; }

    [JsonPropertyName("watchlist_hotkeys")]
    public List<LegacyV3HotkeyDTO>? WatchlistHotkeys { get; set; }
}

/// <summary>
/// One legacy binding: a combined action plus the key and modifier keys it fires on, using the
/// input types from System.Windows.Input.
/// </summary>
public class LegacyV3HotkeyDTO
{
    /// <summary>
    /// MapLegacyList skips entries whose action is None.
    /// </summary>
    [JsonPropertyName("action")]
    public LegacyCombinedHotkeyAction Action { get; set; }

    [JsonPropertyName("modifiers")]
    public List<ModifierKeys>? Modifiers { get; set; }

    [JsonPropertyName("key")]
    public Key? Key { get; set; }
}
