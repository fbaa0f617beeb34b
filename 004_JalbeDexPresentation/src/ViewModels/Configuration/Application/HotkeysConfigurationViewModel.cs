/*
 * Builds the editable hotkey list for the settings screen and runs a capture session that records
 * a new key, mouse button or modifier combination for one action. InitHotkeys gathers the
 * changeable actions from the hotkey groups into ordered sections, and SetActiveCategory filters
 * them into VisibleSections. BeginCapturingKeysCommand opens a session by setting
 * _currentHotkeyActionModel. The view then forwards keyboard and mouse events to the On* methods,
 * which fill the captured fields until CommitCapturedHotkey or Escape ends the session through
 * FinishCaptureSession. A one-second timer commits the capture if no release event arrives, and
 * the per-hotkey commands are disabled while a session is open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Configurations.Hotkeys;
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Localization.Enums;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Hotkeys;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.Presentation.ViewModels.Configuration.Base;

namespace JalbeDex.Presentation.ViewModels.Configuration.Application;

public class HotkeysConfigurationViewModel : BaseConfigurationAreaViewModel
{
    /// <summary>
    /// Display order of sections. A section whose name key is absent from this list sorts after all
    /// the listed ones.
    /// </summary>
    private static readonly IReadOnlyList<TranslationKey> SectionOrder =
    [
        TranslationKey.GlobalHotkeys,
        TranslationKey.OrderBookHotkeys,
        TranslationKey.OrderBookControlHotkeys,
        TranslationKey.TickerClusterHotkeys,
        TranslationKey.TradeTicksHotkeys,
        TranslationKey.ChartHotkeys,
        TranslationKey.CommonChart,
        TranslationKey.Screener,
        TranslationKey.ScreenerPersonal,
        TranslationKey.Watchlist
    ];

    /// <summary>
    /// Maps each section key to its position in SectionOrder, for example TickerClusterHotkeys to
    /// 3. ToDictionary would throw during type initialization if a key appeared twice in the list.
    /// </summary>
    private static readonly Dictionary<TranslationKey, int> SectionOrderPriorities = SectionOrder
        .Select((sectionKey, index) => new { sectionKey, index })
        .ToDictionary(item => item.sectionKey, item => item.index);

    private ConfigurationAreaType? _activeCategory;
    private HotkeySectionModel _selectedSection;

    private HotKeysConfiguration HotKeysConfiguration => AppConfiguration.HotKeysConfiguration;

    public ConfigurationAreaType? ActiveCategory => _activeCategory;

    /// <summary>
    /// Selecting a category rebuilds VisibleSections and moves the selection to its first section
    /// before the change is announced.
    /// </summary>
    public void SetActiveCategory(ConfigurationAreaType type)
    {
        _activeCategory = type;
        UpdateVisibleSections();
        OnPropertyChanged(nameof(ActiveCategory));
    }

    /// <summary>
    /// Any category type other than the three hotkey ones falls back to the general category key,
    /// so its sections are shown rather than none.
    /// </summary>
    private static TranslationKey GetCategoryKey(ConfigurationAreaType type) => type switch
    {
        ConfigurationAreaType.HotkeysGeneral => TranslationKey.HotkeysCategoryGeneral,
        ConfigurationAreaType.HotkeysOrderBook => TranslationKey.HotkeysCategoryOrderBook,
        ConfigurationAreaType.HotkeysCharts => TranslationKey.HotkeysCategoryCharts,
        _ => TranslationKey.HotkeysCategoryGeneral
    };

    /// <summary>
    /// With no active category nothing is visible. Otherwise only sections whose category key
    /// matches are kept, and SelectedSection is reset to the first of them, or to null when the
    /// filter yields none.
    /// </summary>
    private void UpdateVisibleSections()
    {
        if (_activeCategory == null)
            VisibleSections = [];
        else
            VisibleSections = Sections.Where(s => s.CategoryNameKey == GetCategoryKey(_activeCategory.Value)).ToList();

        SelectedSection = VisibleSections.Count > 0 ? VisibleSections[0] : null;

        OnPropertyChanged(nameof(VisibleSections));
        OnPropertyChanged(nameof(SelectedSection));
    }

    public HotkeySectionModel SelectedSection
    {
        get => GetProperty(ref _selectedSection);
        set => SetProperty(ref _selectedSection, value);
    }

    public AsyncRelayCommand<HotkeyActionModel> BeginCapturingKeysCommand { get; }

    public AsyncRelayCommand<HotkeyActionModel> RevertHotkeyCommand { get; }

    public AsyncRelayCommand<HotkeyActionModel> DisableHotkeyCommand { get; }
    /// <summary>
    /// True from BeginCapturingKeysCommand until FinishCaptureSession clears the model. Every
    /// capture handler returns early while it is false.
    /// </summary>
    public bool IsCapturingKeys => _currentHotkeyActionModel is not null;

    public EnhancedObservableCollection<HotkeySectionModel> Sections { get; private set; } = new EnhancedObservableCollection<HotkeySectionModel>();

    public List<HotkeySectionModel> VisibleSections { get; private set; } = [];

    public RelayCommand RevertHotkeysCommand { get; }

    /// <summary>
    /// _modifierKeys holds the modifiers read on the last key down. _capturedModifiers is what gets
    /// committed, and it is cleared between sessions.
    /// </summary>
    private List<ModifierKeys> _modifierKeys = [];
    private List<ModifierKeys> _capturedModifiers = [];
    private HotkeyActionModel? _currentHotkeyActionModel;
    private readonly System.Timers.Timer _hotkeyCaptureTimer;
    private Key? _capturedKey;
    private MouseKeyType? _capturedMouseKey;

    public HotkeysConfigurationViewModel(AppConfiguration appConfiguration,
        IHandlingNotificationManager notificationManager) :
        base(appConfiguration, notificationManager)
    {
        // Elapsed is raised on a thread-pool thread, which is why FinishCaptureSession marshals
        // its notifications to the dispatcher.
        _hotkeyCaptureTimer ??= new System.Timers.Timer();
        _hotkeyCaptureTimer.Interval = 1000;
        _hotkeyCaptureTimer.Elapsed += OnHotkeyCaptureTimeout;

        InitHotkeys();

        // All three per-hotkey commands can run only when no capture is active, so a revert or
        // disable cannot change hotkeys mid-capture.
        BeginCapturingKeysCommand = new AsyncRelayCommand<HotkeyActionModel?>(async model =>
            {
                _currentHotkeyActionModel = model;
                ResetCaptureState();
                OnPropertyChanged(nameof(IsCapturingKeys));
            },
            _ => _currentHotkeyActionModel == null);

        RevertHotkeyCommand = new AsyncRelayCommand<HotkeyActionModel?>(async model =>
            {
                if (model == null) return;

                // ReplaceHotkey returns false when the defaults collide with another hotkey in the
                // same tab. In that case the user is shown the default combination that collided.
                if (!model.Parent.ReplaceHotkey(model, model.DefaultKey, model.DefaultMouseKey, model.DefaultModifiers))
                {
                    var defaultCombination = model.GetDefaultDisplayCombination();
                    NotificationManager.ShowNotification("Unable to revert hotkey",
                        "Default hotkey { " + defaultCombination + " } collides with an existing one in this tab",
                        NotificationType.Error);
                }
            },
            _ => _currentHotkeyActionModel == null);

        DisableHotkeyCommand = new AsyncRelayCommand<HotkeyActionModel?>(async model =>
            {
                // Null models and hotkeys not marked as disableable are ignored.
                if (model is not { CanBeDisabled: true }) return;
                model.Parent.DisableHotkey(model);
            },
            _ => _currentHotkeyActionModel == null);

        RevertHotkeysCommand = new RelayCommand(RevertHotkeys);

        // A restore replaces the hotkey models, so the sections are rebuilt from scratch. The
        // handler is removed in Dispose.
        HotKeysConfiguration.WasRestored += HotKeysConfigurationOnWasRestored;
    }

    /// <summary>
    /// Mouse down only records the button and the current modifiers. It stops the timer so that a
    /// pending modifier-only timeout cannot commit first, and the commit happens on the matching
    /// mouse up.
    /// </summary>
    public void OnMouseDown(MouseKeyType mouseKey)
    {
        if (_currentHotkeyActionModel is null || mouseKey == MouseKeyType.None) return;
        if (_currentHotkeyActionModel.IsMouseKeyDisallowed(mouseKey)) return;

        _hotkeyCaptureTimer.Stop();
        _capturedMouseKey = mouseKey;
        _capturedModifiers = DeviceHelper.GetPressedModifierKeys();
    }

    public void OnMouseUp(MouseKeyType mouseKey)
    {
        if (_currentHotkeyActionModel is null || mouseKey == MouseKeyType.None) return;
        if (_currentHotkeyActionModel.IsMouseKeyDisallowed(mouseKey)) return;

        _capturedMouseKey = mouseKey;
        _capturedModifiers = DeviceHelper.GetPressedModifierKeys();
        CommitCapturedHotkey();
    }

    /// <summary>
    /// The wheel has no release event, so a wheel notch commits at once.
    /// </summary>
    public void OnMouseWheel(MouseKeyType mouseKey)
    {
        if (_currentHotkeyActionModel is null || mouseKey == MouseKeyType.None) return;
        if (_currentHotkeyActionModel.IsMouseKeyDisallowed(mouseKey)) return;

        _capturedMouseKey = mouseKey;
        _capturedModifiers = DeviceHelper.GetPressedModifierKeys();
        CommitCapturedHotkey();
    }

    public void OnKeyDown(KeyEventArgs e)
    {
        if (_currentHotkeyActionModel is null)
            return;

        BeginCapturingKeysCommand.NotifyCanExecuteChanged();

        _modifierKeys = DeviceHelper.GetPressedModifierKeys();

        // WPF reports keys pressed together with Alt as Key.System, so the real key is taken from
        // SystemKey.
        var key = e.Key is Key.System ? e.SystemKey : e.Key;
        _capturedModifiers = _modifierKeys.ToList();

        // A lone modifier clears any previous key and starts the timer. If no other key follows
        // within 1000 ms, the timeout commits the modifiers alone; for example, holding Ctrl and
        // Shift yields a Ctrl+Shift hotkey.
        var isModifierKey = DeviceHelper.AllModifiers.Contains(key);
        if (isModifierKey)
        {
            _capturedKey = null;
            _hotkeyCaptureTimer.Start();
            return;
        }

        _hotkeyCaptureTimer.Stop();

        // Escape is never captured as a hotkey. It disables the action's hotkey and ends the
        // session.
        if (key == Key.Escape)
        {
            _currentHotkeyActionModel.Parent.DisableHotkey(_currentHotkeyActionModel);
            FinishCaptureSession();
            return;
        }

        if (!DeviceHelper.AllModifiers.Contains(key))
            _capturedKey = key;

        // Stopping and starting again restarts the countdown, so a key whose release is never seen
        // is still committed about a second after its last key down.
        _hotkeyCaptureTimer.Stop();

        _hotkeyCaptureTimer.Start();
    }

    public void OnKeyUp(KeyEventArgs e)
    {
        if (_currentHotkeyActionModel is null)
            return;

        var key = e.Key is Key.System ? e.SystemKey : e.Key;

        // Releasing the captured key commits the combination, so Ctrl+K is recorded when K goes
        // up.
        if (_capturedKey.HasValue && key == _capturedKey.Value)
        {
            CommitCapturedHotkey();
            return;
        }

        // Releasing a modifier commits a modifier-only combination, but only when no key or mouse
        // button was captured and some modifiers were.
        if (!_capturedKey.HasValue && !_capturedMouseKey.HasValue && DeviceHelper.AllModifiers.Contains(key) &&
            _capturedModifiers.Count > 0)
        {
            CommitCapturedHotkey();
        }
    }

    /// <summary>
    /// Runs on the timer's thread. The null check skips the commit when a release event has already
    /// ended the session.
    /// </summary>
    private void OnHotkeyCaptureTimeout(object? sender, EventArgs e)
    {
        _hotkeyCaptureTimer.Stop();
        if (_currentHotkeyActionModel is null)
            return;

        CommitCapturedHotkey();
    }

    private void CommitCapturedHotkey()
    {
        if (_currentHotkeyActionModel is null)
            return;

        // An uncaptured key becomes default(Key), which is Key.None. An uncaptured mouse button
        // becomes the default value of its enum.
        var key = _capturedKey ?? default(Key);
        var mouseKey = _capturedMouseKey ?? default(MouseKeyType);
        // Falls back to the modifiers held right now when none were recorded.
        var modifiers = _capturedModifiers.Count > 0 ? _capturedModifiers : DeviceHelper.GetPressedModifierKeys();

        // On a collision the error is shown, but the session ends either way, so the user must
        // start a new capture to try again.
        if (!_currentHotkeyActionModel.Parent.ReplaceHotkey(_currentHotkeyActionModel, key, mouseKey, modifiers))
            NotificationManager.ShowNotification("Invalid Hotkey",
                "New hotkey that you specified collides with an existing one in this tab", NotificationType.Error);
        FinishCaptureSession();
    }

    private void ResetCaptureState()
    {
        _capturedKey = null;
        _capturedMouseKey = null;
        _capturedModifiers = [];
    }

    /// <summary>
    /// This method can be reached from the timer thread, so the command and property notifications
    /// are invoked on the UI dispatcher.
    /// </summary>
    private void FinishCaptureSession()
    {
        _hotkeyCaptureTimer.Stop();
        _currentHotkeyActionModel = null;
        ResetCaptureState();

        System.Windows.Application.Current.Dispatcher.Invoke(() =>
        {
            BeginCapturingKeysCommand.NotifyCanExecuteChanged();
            OnPropertyChanged(nameof(IsCapturingKeys));
        });
    }

    /// <summary>
    /// Gathers actions from all nine groups in a fixed order. Only the actions that can be changed
    /// are kept afterwards.
    /// </summary>
    private void InitHotkeys()
    {
        var hotkeys = HotKeysConfiguration;
        var allHotkeyModels = new List<HotkeyActionModel>();
        allHotkeyModels.AddRange(hotkeys.GlobalHotkeysGroup.NewHotkeyActionModels);
        allHotkeyModels.AddRange(hotkeys.CommonOrderBookHotkeysGroup.NewHotkeyActionModels);
        allHotkeyModels.AddRange(hotkeys.OrderBookHotkeysGroup.NewHotkeyActionModels);
        allHotkeyModels.AddRange(hotkeys.TicksClusterHotkeysGroup.NewHotkeyActionModels);
        allHotkeyModels.AddRange(hotkeys.TradeTicksHotkeysGroup.NewHotkeyActionModels);
        allHotkeyModels.AddRange(hotkeys.CommonChartHotkeysGroup.NewHotkeyActionModels);
        allHotkeyModels.AddRange(hotkeys.ChartHotkeysGroup.NewHotkeyActionModels);
        allHotkeyModels.AddRange(hotkeys.ScreenerHotkeysGroup.NewHotkeyActionModels);
        allHotkeyModels.AddRange(hotkeys.WatchlistHotkeysGroup.NewHotkeyActionModels);

        // GroupBy keeps first-appearance order, and the index records it. Sections are then sorted
        // by their SectionOrder position. Unlisted sections get int.MaxValue and stay in
        // first-appearance order at the end.
        var sections = allHotkeyModels
            .Where(m => m.CanBeChanged)
            .GroupBy(m => new { m.HotkeyCategory, m.HotkeySection })
            .Select((group, index) => new
            {
                Model = new HotkeySectionModel(group.Key.HotkeyCategory, group.Key.HotkeySection, group.ToList()),
                OriginalIndex = index
            })
            .OrderBy(item => SectionOrderPriorities.GetValueOrDefault(item.Model.SectionNameKey, int.MaxValue))
            .ThenBy(item => item.OriginalIndex)
            .Select(item => item.Model)
            .ToList();

        // Sections is replaced rather than mutated, so its property change is raised explicitly
        // after VisibleSections is refreshed from the new list.
        Sections = new EnhancedObservableCollection<HotkeySectionModel>(sections);
        UpdateVisibleSections();
        OnPropertyChanged(nameof(Sections));
    }

    private void HotKeysConfigurationOnWasRestored(object? sender, EventArgs e)
    {
        InitHotkeys();
    }

    /// <summary>
    /// Only restores the configuration. The displayed sections are rebuilt by
    /// HotKeysConfigurationOnWasRestored when WasRestored is raised.
    /// </summary>
    private void RevertHotkeys()
    {
        HotKeysConfiguration.RestoreHotKeys();
    }

    /// <summary>
    /// Unsubscribing stops the configuration's event from keeping this view model reachable and
    /// from rebuilding sections after disposal.
    /// </summary>
    public override void Dispose()
    {
        HotKeysConfiguration.WasRestored -= HotKeysConfigurationOnWasRestored;
        base.Dispose();
    }
}
