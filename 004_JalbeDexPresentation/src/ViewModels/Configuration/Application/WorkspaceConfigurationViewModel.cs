/*
 * Edits workspace settings and writes each change straight into the shared workspace
 * configuration. The constructor builds picker lists from every WindowDisplayMode and
 * ChartPosition value and selects the entries that match the stored settings. OnOpened resyncs
 * those selections and rebuilds the per-exchange spot and futures rows from the stored order and
 * the allowed set. Toggling a row rewrites the allowed set and sends a notification, while
 * MoveExchange saves the reordered rows as the new exchange order.
 */
using System.Collections.ObjectModel;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Configurations.Workspace;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Workspace;
using JalbeDex.ApplicationCore.Primitives.Models.Watchlist;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.Presentation.ViewModels.Configuration.Base;

namespace JalbeDex.Presentation.ViewModels.Configuration.Application;

public class WorkspaceConfigurationViewModel : BaseConfigurationAreaViewModel
{
    public WorkspaceGenericConfiguration GenericConfiguration => AppConfiguration.WorkspaceGenericConfiguration;

    private WindowDisplayModeConfigurationModel _windowDisplayModeConfigurationModel;
    public WindowDisplayModeConfigurationModel WindowDisplayModeConfigurationModel
    {
        get => _windowDisplayModeConfigurationModel;
        set => SetProperty(ref _windowDisplayModeConfigurationModel, value, () => { GenericConfiguration.WindowDisplayMode = value.Type; });
    }

    private ChartPositionConfigurationModel _chartPositionConfigurationModel;
    public ChartPositionConfigurationModel ChartPositionConfigurationModel
    {
        get => _chartPositionConfigurationModel;
        set => SetProperty(ref _chartPositionConfigurationModel, value, () => { GenericConfiguration.ChartPosition = value.Type; });
    }

    public override void OnOpened()
    {
        // The backing field is assigned directly, which bypasses the setter's write-back callback
        // while the selection is resynced to the stored value. A stored Type that is missing from
        // the list gets a fresh model instead.
        if (WindowDisplayModeConfigurationModel.Type != GenericConfiguration.WindowDisplayMode)
        {
            _windowDisplayModeConfigurationModel = WindowDisplayModeConfigurationModels.FirstOrDefault(m => m.Type == GenericConfiguration.WindowDisplayMode)
                                                   ?? new WindowDisplayModeConfigurationModel(GenericConfiguration.WindowDisplayMode);
            OnPropertyChanged(nameof(WindowDisplayModeConfigurationModel));
        }

        if (ChartPositionConfigurationModel.Type != GenericConfiguration.ChartPosition)
        {
            _chartPositionConfigurationModel = ChartPositionConfigurationModels.FirstOrDefault(m => m.Type == GenericConfiguration.ChartPosition)
                                               ?? new ChartPositionConfigurationModel(GenericConfiguration.ChartPosition);
            OnPropertyChanged(nameof(ChartPositionConfigurationModel));
        }

        // Handlers are detached from the old rows before they are discarded, so those rows no
        // longer rewrite the allowed set and reopening does not stack subscriptions.
        foreach (var model in AllowedAggregatedExchangesSet)
            model.MarketTypeChanged -= AggregatedExchangeMarketModelOnMarketTypeChanged;

        AllowedAggregatedExchangesSet.Clear();

        var allowedSet = GenericConfiguration.AllowedAggregatedExchangeMarketTypes;
        var allExchanges = Enum.GetValues<CommonExchangeType>();

        // Stored exchanges that still exist as enum values come first, in their stored order, and
        // every remaining value is appended after them; Distinct keeps the first occurrence of
        // each. For example, stored [C, A] with enum values A, B, C yields C, A, B.
        var newModels = GenericConfiguration
            .AggregatedSetExchangeOrder
            .Where(e => Array.IndexOf(allExchanges, e) >= 0)
            .Concat(allExchanges)
            .Distinct()
            .ToList()
            .Select(e => new WatchlistMultiAdderModel(e)
            {
                IsSpotAdded = allowedSet.Contains(new ExchangeAndMarketTypeKey(e, MarketType.Spot)),
                IsFuturesAdded = allowedSet.Contains(new ExchangeAndMarketTypeKey(e, MarketType.Futures))
            })
            .ToList();

        // The rows are added in one batch with a single Reset notification. Change handlers are
        // attached only after the rows are built, so setting their initial flags from the
        // configuration does not rewrite it.
        AllowedAggregatedExchangesSet.AddRange(
            newModels,
            System.Collections.Specialized.NotifyCollectionChangedAction.Reset);

        foreach (var model in AllowedAggregatedExchangesSet)
            model.MarketTypeChanged += AggregatedExchangeMarketModelOnMarketTypeChanged;
    }

    public bool IsFuturesFirstByDefault
    {
        get => GenericConfiguration.AggregatedSetIsFuturesFirstByDefault;
        set
        {
            if (GenericConfiguration.AggregatedSetIsFuturesFirstByDefault == value)
                return;
            GenericConfiguration.AggregatedSetIsFuturesFirstByDefault = value;
            OnPropertyChanged(nameof(IsFuturesFirstByDefault));
        }
    }

    public EnhancedObservableCollection<WatchlistMultiAdderModel> AllowedAggregatedExchangesSet { get; } = [];

    /// <summary>
    /// Same-index and out-of-range moves are ignored. After a valid move, the whole row order is
    /// saved as the exchange order that OnOpened reads back.
    /// </summary>
    public void MoveExchange(int oldIndex, int newIndex)
    {
        if (oldIndex == newIndex)
            return;
        if (oldIndex < 0 || oldIndex >= AllowedAggregatedExchangesSet.Count)
            return;
        if (newIndex < 0 || newIndex >= AllowedAggregatedExchangesSet.Count)
            return;

        AllowedAggregatedExchangesSet.Move(oldIndex, newIndex);
        GenericConfiguration.AggregatedSetExchangeOrder = AllowedAggregatedExchangesSet.Select(x => x.ExchangeType).ToList();
    }

    /// <summary>
    /// The allowed set is rebuilt from scratch from both flags on every row instead of applying
    /// only the single change. For example, a row with only futures checked adds just its Futures
    /// key.
    /// </summary>
    private void AggregatedExchangeMarketModelOnMarketTypeChanged()
    {
        var allowedSet = GenericConfiguration.AllowedAggregatedExchangeMarketTypes;
        allowedSet.Clear();

        foreach (var m in AllowedAggregatedExchangesSet)
        {
            if (m.IsSpotAdded)
                allowedSet.Add(new ExchangeAndMarketTypeKey(m.ExchangeType, MarketType.Spot));
            if (m.IsFuturesAdded)
                allowedSet.Add(new ExchangeAndMarketTypeKey(m.ExchangeType, MarketType.Futures));
        }

        // The configuration is notified only after the set is fully rebuilt, so listeners never
        // see a half-filled set.
        GenericConfiguration.NotifyAggregatedExchangeMarketTypesChanged();
    }

    public ObservableCollection<WindowDisplayModeConfigurationModel> WindowDisplayModeConfigurationModels { get; } = [];

    public ObservableCollection<ChartPositionConfigurationModel> ChartPositionConfigurationModels { get; } = [];

    public WorkspaceConfigurationViewModel(AppConfiguration appConfiguration, IHandlingNotificationManager notificationManager)
        : base(appConfiguration, notificationManager)
    {
        foreach (var t in Enum.GetValues<WindowDisplayMode>())
            WindowDisplayModeConfigurationModels.Add(new WindowDisplayModeConfigurationModel(t));

        // The backing fields are filled directly. The fallback covers a stored value that is not
        // among the enum values, so the selections start non-null, which the Type comparisons in
        // OnOpened depend on.
        _windowDisplayModeConfigurationModel = WindowDisplayModeConfigurationModels.FirstOrDefault(m => m.Type == GenericConfiguration.WindowDisplayMode)
                                               ?? new WindowDisplayModeConfigurationModel(GenericConfiguration.WindowDisplayMode);

        foreach (var t in Enum.GetValues<ChartPosition>())
            ChartPositionConfigurationModels.Add(new ChartPositionConfigurationModel(t));

        _chartPositionConfigurationModel = ChartPositionConfigurationModels.FirstOrDefault(m => m.Type == GenericConfiguration.ChartPosition)
                                           ?? new ChartPositionConfigurationModel(GenericConfiguration.ChartPosition);
    }
}
