/*
 * Backs the chart settings page. It exposes the shared chart-generic and font configuration
 * objects from AppConfiguration for binding, and adds option lists, an indicator picker, an
 * average-or-median choice and colour collections. The constructor builds all of this once. It
 * takes indicators from a fresh IndicatorStorage, wraps enum values in option arrays, picks the
 * volume mode that matches the stored flag, and maps colour models from the tools theme. OnOpened
 * later asks every colour model to raise its theme notification again. A new volume calculation
 * mode is written straight back into GenericConfiguration.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Configurations.Chart;
using JalbeDex.ApplicationCore.Configurations.Font;
using JalbeDex.ApplicationCore.Primitives;
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Themes;
using JalbeDex.ApplicationCore.Services;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using JalbeDex.Presentation.Commands;
using JalbeDex.Presentation.Controls.Chart.Indicators;
using JalbeDex.Presentation.ViewModels.Configuration.Base;

namespace JalbeDex.Presentation.ViewModels.Configuration.Application;

public class ChartGenericConfigurationViewModel : BaseConfigurationAreaViewModel
{
    public List<AbstractIndicator> AvailableIndicators { get; }
    /// <summary>
    /// Read through AppConfiguration on every access, so bindings edit the shared configuration
    /// object itself rather than a copy held by this view model.
    /// </summary>
    public ChartGenericConfiguration GenericConfiguration => AppConfiguration.ChartGenericConfiguration;
    public FontFamilyConfiguration FontFamilyConfiguration => AppConfiguration.FontFamilyConfiguration;
    /// <summary>
    /// Holds a reference to the defaults array, so the same array instance backs this list and the
    /// defaults.
    /// </summary>
    public int[] FontSizes { get; } = FontFamilyConfigurationModelDefaults.FontSizes;
    /// <summary>
    /// Kept as a separate collection from CrosshairLineThickness even though the values match, so
    /// either list can change without affecting the other.
    /// </summary>
    public ObservableCollection<float> DrawnLinesThickness { get; } = [ .1f, .5f, 1, 1.5f, 2f, 3f, 4f, 5f ];
    public ObservableCollection<float> CrosshairLineThickness { get; } = [ .1f, .5f, 1, 1.5f, 2f, 3f, 4f, 5f ];
    public CrosshairLineStyleConfigurationModel[] CrosshairLineStyleConfigurationModels { get; }
    public ChartZoomModeConfigurationModel[] ChartZoomModeConfigurationModels { get; }
    public NatrAverageType[] NatrAverageTypes { get; }
    public NatrBoardPosition[] NatrBoardPositions { get; }
    public VolumeAggregationMode[] VolumeAggregationModes { get; }
    public ScreenerTextPosition[] ScreenerTextPositions { get; }
    public PositionIndicatorSideConfigurationModel[] PositionIndicatorSideConfigurationModels { get; }
    public ScreenerTextPositionConfigurationModel[] ScreenerTextPositionConfigurationModels { get; }
    public NatrBoardPositionConfigurationModel[] NatrBoardPositionConfigurationModels { get; }
    public VolumeAggregationModesConfigurationModel[] VolumeAggregationModesConfigurationModels { get; }

    private AbstractIndicator? _selectedIndicator;
    /// <summary>
    /// Raises the change notification by hand instead of through SetProperty, and only when a
    /// different reference is assigned.
    /// </summary>
    public AbstractIndicator? SelectedIndicator
    {
        get => _selectedIndicator;
        set
        {
            // Reassigning the same indicator raises no PropertyChanged.
            if (_selectedIndicator != value)
            {
                _selectedIndicator = value;
                OnPropertyChanged(nameof(SelectedIndicator));
            }
        }
    }

    private bool _isDropDownOpen;
    /// <summary>
    /// Bound to the indicator drop-down; IndicatorSelectedCommand sets it to false to close the
    /// list after a choice.
    /// </summary>
    public bool IsDropDownOpen
    {
        get => _isDropDownOpen;
        set => SetProperty(ref _isDropDownOpen, value);
    }

    // Volume Calculation Mode - to average or median types of statistics
    public List<VolumeCalculationMode> VolumeCalculationModes { get; }
    /// <summary>
    /// Mirrors GenericConfiguration.IsHeatmapVolumeMedian; the setter keeps the two in step.
    /// </summary>
    private VolumeCalculationMode? _selectedVolumeCalculationMode;

    public VolumeCalculationMode? SelectedVolumeCalculationMode
    {
        get => _selectedVolumeCalculationMode;
        set
        {
            // The field is stored and the change raised before the configuration flag is touched.
            SetProperty(ref _selectedVolumeCalculationMode, value);
            // A null value, for example when a binding clears the selection, leaves the stored
            // flag as it is. If the flag is true and null arrives, it stays true. A non-null mode
            // writes its IsMedian.
            GenericConfiguration.IsHeatmapVolumeMedian = value?.IsMedian
                ?? GenericConfiguration.IsHeatmapVolumeMedian;
        }
    }

    public ICommand IndicatorSelectedCommand { get; }

    // Color settings
    public EnhancedObservableCollection<ColorConfigurationModel> RsiColors { get; } = new();
    public EnhancedObservableCollection<ColorConfigurationModel> StochasticColors { get; } = new();
    public EnhancedObservableCollection<ColorConfigurationModel> NatrColors { get; } = new();
    public EnhancedObservableCollection<ColorConfigurationModel> AutoLevelsColors { get; } = new();
    public EnhancedObservableCollection<ColorConfigurationModel> AutoTrendsColors { get; } = new();
    public EnhancedObservableCollection<ColorConfigurationModel> HorizontalVolumeColors { get; } = new();
    public EnhancedObservableCollection<ColorConfigurationModel> HeatmapColors { get; } = new();
    public EnhancedObservableCollection<ColorConfigurationModel> OpenInterestColors { get; } = new();
    public EnhancedObservableCollection<ColorConfigurationModel> OpenInterestHistogramColors { get; } = new();
    public CommunityToolkit.Mvvm.Input.IRelayCommand<VolumeAggregationMode> VolumeAggregationModeSelectionChanged { get; }

    public ChartGenericConfigurationViewModel(
        AppConfiguration appConfiguration,
        IHandlingNotificationManager notificationManager,
        IPaywall paywall)
        : base(appConfiguration, notificationManager)
    {
        // available indicators
        var indicatorStorage = new IndicatorStorage(null, appConfiguration, null, paywall, null, null);
        // IndicatorStorage is built with only the configuration and paywall. Its Indicators list
        // becomes the selectable set without being copied.
        AvailableIndicators = indicatorStorage.Indicators;
        // With an empty list, SelectedIndicator stays null.
        if (AvailableIndicators.Count > 0)
            SelectedIndicator = AvailableIndicators.First();

        // command to handle indicator choice change
        IndicatorSelectedCommand = new RelayCommand(param =>
        {
            // A parameter that is not an AbstractIndicator leaves the selection unchanged, but the
            // drop-down still closes below.
            if (param is AbstractIndicator indicator)
                SelectedIndicator = indicator;

            // The drop-down closes after every invocation, whatever parameter was passed.
            IsDropDownOpen = false;
        });

        // configuration models
        NatrAverageTypes = Enum.GetValues<NatrAverageType>();
        // Plain enum arrays in the order Enum.GetValues returns them, which is by underlying
        // value.
        NatrBoardPositions = Enum.GetValues<NatrBoardPosition>();
        VolumeAggregationModes = Enum.GetValues<VolumeAggregationMode>();
        ScreenerTextPositions = Enum.GetValues<ScreenerTextPosition>();
        // Each enum value is wrapped in its own configuration model, one per value. This keeps the
        // same Enum.GetValues order, so index positions line up with the plain arrays above.
        PositionIndicatorSideConfigurationModels = Enum.GetValues<PositionIndicatorSide>()
            .Select(e => new PositionIndicatorSideConfigurationModel(e)).ToArray();
        ScreenerTextPositionConfigurationModels= Enum.GetValues<ScreenerTextPosition>()
            .Select(e => new ScreenerTextPositionConfigurationModel(e)).ToArray();
        NatrBoardPositionConfigurationModels = Enum.GetValues<NatrBoardPosition>()
            .Select(e => new NatrBoardPositionConfigurationModel(e)).ToArray();
        CrosshairLineStyleConfigurationModels = Enum.GetValues<CrosshairLineStyle>()
            .Select(e => new CrosshairLineStyleConfigurationModel(e)).ToArray();
        ChartZoomModeConfigurationModels = Enum.GetValues<ChartZoomMode>()
            .Select(e => new ChartZoomModeConfigurationModel(e)).ToArray();
        VolumeAggregationModesConfigurationModels = Enum.GetValues<VolumeAggregationMode>()
            .Select(e => new VolumeAggregationModesConfigurationModel(e)).ToArray();

        // Exactly two entries, average at index 0 and median at index 1; index 0 is the fallback
        // used below.
        VolumeCalculationModes = new List<VolumeCalculationMode>
        {
            new() { DisplayName = L.AverageType, IsMedian = false },
            new() { DisplayName = L.MedianType, IsMedian = true }
        };
        // The value is assigned through the property, so the setter also writes IsMedian back to
        // the configuration. Because the chosen entry matches the stored flag, the flag keeps its
        // value. For example, a stored false selects the average entry and writes false again.
        SelectedVolumeCalculationMode = VolumeCalculationModes
            .FirstOrDefault(x => x.IsMedian == GenericConfiguration.IsHeatmapVolumeMedian)
                ?? VolumeCalculationModes[0];

        #region Colors

        // All nine colour collections are mapped from this single tools theme object, read once at
        // construction.
        var toolsTheme = appConfiguration.ThemesConfiguration.ToolsTheme;

        // Each collection is filled here exactly once; nothing else in this class adds or removes
        // colour models.
        RsiColors.AddRange(ColorConfigurationModelsMapper.ChartRsiColorConfigurationModels(toolsTheme));
        StochasticColors.AddRange(ColorConfigurationModelsMapper.ChartStochasticColorConfigurationModels(toolsTheme));
        NatrColors.AddRange(ColorConfigurationModelsMapper.ChartNatrColorConfigurationModels(toolsTheme));
        AutoLevelsColors.AddRange(ColorConfigurationModelsMapper.ChartAutoLevelsColorConfigurationModels(toolsTheme));
        AutoTrendsColors.AddRange(ColorConfigurationModelsMapper.ChartAutoTrendsColorConfigurationModels(toolsTheme));
        HorizontalVolumeColors.AddRange(ColorConfigurationModelsMapper.ChartHorizontalVolumeColorConfigurationModels(toolsTheme));
        HeatmapColors.AddRange(ColorConfigurationModelsMapper.ChartHeatmapColorConfigurationModels(toolsTheme));
        OpenInterestColors.AddRange(ColorConfigurationModelsMapper.ChartOpenInterestColorConfigurationModels(toolsTheme));
        OpenInterestHistogramColors.AddRange(ColorConfigurationModelsMapper.ChartOpenInterestHistogramColorConfigurationModels(toolsTheme));

        #endregion
    }

    /// <summary>
    /// Walks all nine colour collections and calls NotifyThemeChanged on each model, so bound
    /// colours can refresh. The collections themselves are not rebuilt.
    /// </summary>
    public override void OnOpened()
    {
        foreach (var item in RsiColors)
            item.NotifyThemeChanged();
        foreach (var item in StochasticColors)
            item.NotifyThemeChanged();
        foreach (var item in NatrColors)
            item.NotifyThemeChanged();
        foreach (var item in AutoLevelsColors)
            item.NotifyThemeChanged();
        foreach (var item in AutoTrendsColors)
            item.NotifyThemeChanged();
        foreach (var item in HorizontalVolumeColors)
            item.NotifyThemeChanged();
        foreach (var item in HeatmapColors)
            item.NotifyThemeChanged();
        foreach (var item in OpenInterestColors)
            item.NotifyThemeChanged();
        foreach (var item in OpenInterestHistogramColors)
            item.NotifyThemeChanged();
    }

    /// <summary>
    /// One choice in the volume calculation list: DisplayName is the localized label, and IsMedian
    /// is the value copied into GenericConfiguration.IsHeatmapVolumeMedian when the choice is
    /// selected.
    /// </summary>
    public sealed class VolumeCalculationMode
    {
        public string? DisplayName { get; set; }
        public bool IsMedian { get; set; }
    }
}
