/*
 * Keeps nine hotkey groups: one global, four for the order book, two for charts, one screener and
 * one watchlist. The constructor links groups whose keys are checked against each other, then
 * fills every group with its default action models. Load and Save move each group's hotkeys to and
 * from a list of options keyed by OptionType, and RestoreHotKeys (also reached through Reset)
 * refills the defaults. A change in any group is forwarded as one ConfigurationAreaChanged event
 * carrying Hotkeys. The forwarding handlers are detached while groups are loaded or refilled and
 * reattached afterwards, and the constructor never attaches them, so InitConfigurationAreaChanged
 * must run first.
 */
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Save;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Hotkeys;
using JalbeDex.ApplicationCore.Utilities.Mappings;

namespace JalbeDex.ApplicationCore.Configurations.Hotkeys;

/// <summary>
/// Exposes each group read-only and implements the savable-configuration contract for the Hotkeys
/// area.
/// </summary>
public class HotKeysConfiguration : IKeyBindingsConfigurationSavable
{
    #region fields

    #region app config

    /// <summary>
    /// Every group field is readonly and created once, so the collision links made in the
    /// constructor stay valid across Load and RestoreHotKeys, which refill the same instances.
    /// </summary>
    private readonly HotkeysGroup _globalHotkeysGroup = new();

    #endregion

    #region order book config

    /// <summary>
    /// The common order book group sits alongside the three specific order book views below it.
    /// </summary>
    private readonly HotkeysGroup _commonOrderBookHotkeysGroup = new();
    private readonly HotkeysGroup _orderBookHotkeysGroup = new();
    private readonly HotkeysGroup _ticksClusterHotkeysGroup = new();
    private readonly HotkeysGroup _tradeTicksHotkeysGroup = new();

    #endregion

    #region kline chart config

    private readonly HotkeysGroup _commonChartHotkeysGroup = new();
    private readonly HotkeysGroup _chartHotkeysGroup = new();

    #endregion

    #region trading tools config

    private readonly HotkeysGroup _screenerHotkeysGroup = new();
    private readonly HotkeysGroup _watchlistHotkeysGroup = new();

    #endregion

    #endregion

    /// <summary>
    /// Raised only at the end of RestoreHotKeys, after ConfigurationAreaChanged has already been
    /// raised for the same restore.
    /// </summary>
    public event EventHandler<EventArgs>? WasRestored;

    public HotkeysGroup GlobalHotkeysGroup => _globalHotkeysGroup;

    #region order book scope

    public HotkeysGroup CommonOrderBookHotkeysGroup => _commonOrderBookHotkeysGroup;
    public HotkeysGroup OrderBookHotkeysGroup => _orderBookHotkeysGroup;
    public HotkeysGroup TicksClusterHotkeysGroup => _ticksClusterHotkeysGroup;
    public HotkeysGroup TradeTicksHotkeysGroup => _tradeTicksHotkeysGroup;

    #endregion

    #region chart scope

    public HotkeysGroup CommonChartHotkeysGroup => _commonChartHotkeysGroup;
    public HotkeysGroup ChartHotkeysGroup => _chartHotkeysGroup;

    #endregion

    #region other

    public HotkeysGroup ScreenerHotkeysGroup => _screenerHotkeysGroup;
    public HotkeysGroup WatchlistHotkeysGroup => _watchlistHotkeysGroup;

    #endregion

    /// <summary>
    /// Links come before filling, so each group already knows its collided groups when
    /// InitializeHotkeys receives its models.
    /// </summary>
    public HotKeysConfiguration()
    {
        #region configuring collided hotkeys

        // The common order book group is linked to all three specific groups, and each of those
        // back to it, so the links run both ways; the three specific groups are not linked to each
        // other here.
        CommonOrderBookHotkeysGroup.InsertCollidedGroups([OrderBookHotkeysGroup, TicksClusterHotkeysGroup, TradeTicksHotkeysGroup]);
        OrderBookHotkeysGroup.InsertCollidedGroups([CommonOrderBookHotkeysGroup]);
        TicksClusterHotkeysGroup.InsertCollidedGroups([CommonOrderBookHotkeysGroup]);
        TradeTicksHotkeysGroup.InsertCollidedGroups([CommonOrderBookHotkeysGroup]);

        // The chart pair is linked both ways and has no link to any order book group.
        CommonChartHotkeysGroup.InsertCollidedGroups([ChartHotkeysGroup]);
        ChartHotkeysGroup.InsertCollidedGroups([CommonChartHotkeysGroup]);

        #endregion

        #region hotkey filling

        // Each mapper call receives the group it is building models for, and the result goes
        // straight back into that same group.
        GlobalHotkeysGroup.InitializeHotkeys(HotkeyActionModelsMapper.GetGlobalHotkeyModels(GlobalHotkeysGroup));

        CommonOrderBookHotkeysGroup.InitializeHotkeys(HotkeyActionModelsMapper.GetCommonOrderBookHotkeyModels(CommonOrderBookHotkeysGroup));
        OrderBookHotkeysGroup.InitializeHotkeys(HotkeyActionModelsMapper.GetOrderBookHotkeyModels(OrderBookHotkeysGroup));
        TicksClusterHotkeysGroup.InitializeHotkeys(HotkeyActionModelsMapper.GetTicksClusterHotkeyModels(TicksClusterHotkeysGroup));
        TradeTicksHotkeysGroup.InitializeHotkeys(HotkeyActionModelsMapper.GetTradeTicksHotkeyModels(TradeTicksHotkeysGroup));

        CommonChartHotkeysGroup.InitializeHotkeys(HotkeyActionModelsMapper.GetCommonChartHotkeyModels(CommonChartHotkeysGroup));
        ChartHotkeysGroup.InitializeHotkeys(HotkeyActionModelsMapper.GetChartHotkeyModels(ChartHotkeysGroup));

        ScreenerHotkeysGroup.InitializeHotkeys(HotkeyActionModelsMapper.GetScreenerHotkeyModels(ScreenerHotkeysGroup));
        WatchlistHotkeysGroup.InitializeHotkeys(HotkeyActionModelsMapper.GetWatchlistHotkeyModels(WatchlistHotkeysGroup));

        #endregion
    }

    /// <summary>
    /// Puts every group back to its default models and then tells listeners once, instead of once
    /// per group.
    /// </summary>
    public void RestoreHotKeys()
    {
        // While the handlers are detached, any ConfigurationAreaChanged a group raises during
        // refilling is not forwarded.
        UnregisterTrackedGroupsConfigurationAreaChanged();

        #region hotkey filling

        GlobalHotkeysGroup.InitializeHotkeys(HotkeyActionModelsMapper.GetGlobalHotkeyModels(GlobalHotkeysGroup));

        CommonOrderBookHotkeysGroup.InitializeHotkeys(HotkeyActionModelsMapper.GetCommonOrderBookHotkeyModels(CommonOrderBookHotkeysGroup));
        OrderBookHotkeysGroup.InitializeHotkeys(HotkeyActionModelsMapper.GetOrderBookHotkeyModels(OrderBookHotkeysGroup));
        TicksClusterHotkeysGroup.InitializeHotkeys(HotkeyActionModelsMapper.GetTicksClusterHotkeyModels(TicksClusterHotkeysGroup));
        TradeTicksHotkeysGroup.InitializeHotkeys(HotkeyActionModelsMapper.GetTradeTicksHotkeyModels(TradeTicksHotkeysGroup));

        CommonChartHotkeysGroup.InitializeHotkeys(HotkeyActionModelsMapper.GetCommonChartHotkeyModels(CommonChartHotkeysGroup));
        ChartHotkeysGroup.InitializeHotkeys(HotkeyActionModelsMapper.GetChartHotkeyModels(ChartHotkeysGroup));

        ScreenerHotkeysGroup.InitializeHotkeys(HotkeyActionModelsMapper.GetScreenerHotkeyModels(ScreenerHotkeysGroup));
        WatchlistHotkeysGroup.InitializeHotkeys(HotkeyActionModelsMapper.GetWatchlistHotkeyModels(WatchlistHotkeysGroup));

        #endregion

        // Handlers are reattached before the single raise below; as a result, restore also
        // attaches them if InitConfigurationAreaChanged never ran.
        RegisterTrackedGroupsConfigurationAreaChanged();
        RaiseConfigurationAreaChanged();

        WasRestored?.Invoke(this, EventArgs.Empty);
    }

    #region configuration savable base interface implementation

    /// <summary>
    /// Fixed for this class; every forwarded change and every raise reports this value.
    /// </summary>
    private readonly SavableConfigurationType _savableConfigurationType = SavableConfigurationType.Hotkeys;
    public SavableConfigurationType ConfigurationAreaType => _savableConfigurationType;

    public event EventHandler<SavableConfigurationType>? ConfigurationAreaChanged;

    /// <summary>
    /// Detaching before attaching keeps exactly one subscription per group, because removing a
    /// handler that is not subscribed does nothing, so repeated calls do not stack handlers.
    /// </summary>
    public void InitConfigurationAreaChanged()
    {
        UnregisterTrackedGroupsConfigurationAreaChanged();
        RegisterTrackedGroupsConfigurationAreaChanged();
    }

    /// <summary>
    /// Adapter matching the groups' event signature; the incoming sender and area are dropped and
    /// the event is re-raised with this object and the Hotkeys area.
    /// </summary>
    private void RaiseConfigurationAreaChanged(object? sender, SavableConfigurationType s) => RaiseConfigurationAreaChanged();

    private void RaiseConfigurationAreaChanged() => ConfigurationAreaChanged?.Invoke(this, ConfigurationAreaType);

    /// <summary>
    /// Replaces each group's hotkeys from a stored DTO without forwarding the per-group change
    /// events that loading may cause.
    /// </summary>
    public void Load(HotkeyConfigurationDTO dto)
    {
        UnregisterTrackedGroupsConfigurationAreaChanged();

        try
        {
            // Returning here still runs the finally block, so a null DTO leaves the handlers
            // attached and the groups unchanged.
            if (dto is null)
                return;

            // A null option list is treated as empty, so every lookup below goes through the same
            // mapping path.
            var dictionary = ConfigurationOptionsMapper.OptionsToDictionary(dto.HotkeylOptions ?? []);

            // Each group reads the option under its own OptionType key; these keys match the ones
            // Save writes, one key per group.
            _globalHotkeysGroup.Load(GetTypedValue<List<HotkeyDTO>>(OptionType.HotkeysGlobal));

            _commonOrderBookHotkeysGroup.Load(GetTypedValue<List<HotkeyDTO>>(OptionType.HotkeysCommonOrderBook));
            _orderBookHotkeysGroup.Load(GetTypedValue<List<HotkeyDTO>>(OptionType.HotkeysOrderBook));
            _ticksClusterHotkeysGroup.Load(GetTypedValue<List<HotkeyDTO>>(OptionType.HotkeysTicksCluster));
            _tradeTicksHotkeysGroup.Load(GetTypedValue<List<HotkeyDTO>>(OptionType.HotkeysTradeTicks));

            _commonChartHotkeysGroup.Load(GetTypedValue<List<HotkeyDTO>>(OptionType.HotkeysCommonChart));
            _chartHotkeysGroup.Load(GetTypedValue<List<HotkeyDTO>>(OptionType.HotkeysChart));

            _screenerHotkeysGroup.Load(GetTypedValue<List<HotkeyDTO>>(OptionType.HotkeysScreener));
            _watchlistHotkeysGroup.Load(GetTypedValue<List<HotkeyDTO>>(OptionType.HotkeysWatchlist));

            // Local helper over the dictionary built above; it passes a new empty list, the
            // requested option type and that dictionary to the mapper.
            List<HotkeyDTO> GetTypedValue<T>(OptionType type) => ConfigurationOptionsMapper.GetTypedValue(new List<HotkeyDTO>(), type, dictionary);
        }
        finally
        {
            // Runs on normal exit, on the early return and when a group Load or the mapper throws,
            // so handlers are reattached in every case.
            RegisterTrackedGroupsConfigurationAreaChanged();
        }
    }

    /// <summary>
    /// Writes one option per group, in the same order as Load, under the same OptionType keys, so a
    /// saved DTO reloads into the same groups.
    /// </summary>
    public HotkeyConfigurationDTO Save() => new()
    {
        HotkeylOptions =
        [
            ConfigurationOptionsMapper.CreateOption(_globalHotkeysGroup.Save(),
                OptionType.HotkeysGlobal),

            ConfigurationOptionsMapper.CreateOption(_commonOrderBookHotkeysGroup.Save(),
                OptionType.HotkeysCommonOrderBook),
            ConfigurationOptionsMapper.CreateOption(_orderBookHotkeysGroup.Save(),
                OptionType.HotkeysOrderBook),
            ConfigurationOptionsMapper.CreateOption(_ticksClusterHotkeysGroup.Save(),
                OptionType.HotkeysTicksCluster),
            ConfigurationOptionsMapper.CreateOption(_tradeTicksHotkeysGroup.Save(),
                OptionType.HotkeysTradeTicks),

            ConfigurationOptionsMapper.CreateOption(_commonChartHotkeysGroup.Save(),
                OptionType.HotkeysCommonChart),
            ConfigurationOptionsMapper.CreateOption(_chartHotkeysGroup.Save(),
                OptionType.HotkeysChart),

            ConfigurationOptionsMapper.CreateOption(_screenerHotkeysGroup.Save(),
                OptionType.HotkeysScreener),
            ConfigurationOptionsMapper.CreateOption(_watchlistHotkeysGroup.Save(),
                OptionType.HotkeysWatchlist)
        ]
    };

    /// <summary>
    /// Reset has no logic of its own; it performs a full restore, including the
    /// ConfigurationAreaChanged and WasRestored events.
    /// </summary>
    public void Reset()
    {
        RestoreHotKeys();
    }

    /// <summary>
    /// Calling this twice without an unregister in between would subscribe each group twice and
    /// forward each change twice; the callers in this class unregister first.
    /// </summary>
    private void RegisterTrackedGroupsConfigurationAreaChanged()
    {
        GlobalHotkeysGroup.ConfigurationAreaChanged += RaiseConfigurationAreaChanged;

        CommonOrderBookHotkeysGroup.ConfigurationAreaChanged += RaiseConfigurationAreaChanged;
        OrderBookHotkeysGroup.ConfigurationAreaChanged += RaiseConfigurationAreaChanged;
        TicksClusterHotkeysGroup.ConfigurationAreaChanged += RaiseConfigurationAreaChanged;
        TradeTicksHotkeysGroup.ConfigurationAreaChanged += RaiseConfigurationAreaChanged;

        CommonChartHotkeysGroup.ConfigurationAreaChanged += RaiseConfigurationAreaChanged;
        ChartHotkeysGroup.ConfigurationAreaChanged += RaiseConfigurationAreaChanged;

        ScreenerHotkeysGroup.ConfigurationAreaChanged += RaiseConfigurationAreaChanged;
        WatchlistHotkeysGroup.ConfigurationAreaChanged += RaiseConfigurationAreaChanged;
    }

    /// <summary>
    /// Safe to call when nothing is subscribed, because removing an absent handler from a C# event
    /// is a no-op.
    /// </summary>
    private void UnregisterTrackedGroupsConfigurationAreaChanged()
    {
        GlobalHotkeysGroup.ConfigurationAreaChanged -= RaiseConfigurationAreaChanged;

        CommonOrderBookHotkeysGroup.ConfigurationAreaChanged -= RaiseConfigurationAreaChanged;
        OrderBookHotkeysGroup.ConfigurationAreaChanged -= RaiseConfigurationAreaChanged;
        TicksClusterHotkeysGroup.ConfigurationAreaChanged -= RaiseConfigurationAreaChanged;
        TradeTicksHotkeysGroup.ConfigurationAreaChanged -= RaiseConfigurationAreaChanged;

        CommonChartHotkeysGroup.ConfigurationAreaChanged -= RaiseConfigurationAreaChanged;
        ChartHotkeysGroup.ConfigurationAreaChanged -= RaiseConfigurationAreaChanged;

        ScreenerHotkeysGroup.ConfigurationAreaChanged -= RaiseConfigurationAreaChanged;
        WatchlistHotkeysGroup.ConfigurationAreaChanged -= RaiseConfigurationAreaChanged;
    }

    #endregion
}
