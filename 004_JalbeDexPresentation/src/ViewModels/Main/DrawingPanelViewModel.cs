/*
 * Builds the chart drawing-tool panel: a fixed catalogue of drawing tools, a favourites subset
 * saved in application settings, and the toggles that start and cancel drawing on a ChartAdapter.
 * Each tool button's command calls FigureOnClick with its element type. FigureOnClick first makes
 * sure the parent chart's plot is ready, then asks the adapter to start drawing and subscribes to
 * the main window's KeyDown and the adapter's OnDrawingEnded. OnDrawingEnded clears the
 * in-progress state and removes both handlers, so only one drawing is tracked at a time.
 * Favourites are matched by DrawElementType, written as JSON after every toggle and on Dispose,
 * and read back at construction with fresh click commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Localization.Enums;
using JalbeDex.ApplicationCore.Localization.Notifications;
using JalbeDex.ApplicationCore.Localization.Services;
using JalbeDex.ApplicationCore.Primitives.Enums.Application;
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.Presentation.Commands;
using JalbeDex.Presentation.Controls.Chart.ChartBase;
using JalbeDex.Presentation.Controls.Chart.ChartPlot;
using JalbeDex.Presentation.ViewModels.Base;

namespace JalbeDex.Presentation.ViewModels.Main;

/// <summary>
/// A ViewModel for the drawing panel
/// </summary>
public class DrawingPanelViewModel : ViewModelBase
{
    /// <summary>
    /// Stays false until ChartViewModel.TryGetPlot succeeds, so every tool click retries until
    /// then; after that it stays true.
    /// </summary>
    private bool _isInitialized;
    /// <summary>
    /// Index into FavoriteFigures of the tool being drawn, or -1 when no drawing is in progress or
    /// the tool is not a favourite.
    /// </summary>
    private int _drawingFigureIndex = -1;
    /// <summary>
    /// The flag FigureOnClick uses to decide between starting and cancelling.
    /// </summary>
    private bool _isDrawingInProgress;
    /// <summary>
    /// Backing fields for the bindable properties below; each property reads and writes through the
    /// base class's GetProperty and SetProperty.
    /// </summary>
    private bool _panelState = false;
    private bool _popupState = false;
    private bool _magnetState = false;

    /// <summary>
    /// Toggles a tool in or out of FavoriteFigures; the command parameter must be a DrawnFigure,
    /// and any other value is ignored.
    /// </summary>
    public ICommand AddFigureToFavorite { get; }

    /// <summary>
    /// A command responsible for deleting all drawn elements
    /// </summary>
    public ICommand RemoveAllFiguresCommand { get; }

    /// <summary>
    /// A command responsible for changing the <see cref="ChartAdapter.IsMagnetActive"/>
    /// </summary>
    public ICommand EnableMagnetCommand { get; }

    /// <summary>
    /// The state of the <see cref="Popup"/>
    /// </summary>
    public bool PopupState
    {
        get => GetProperty(ref _popupState);
        set => SetProperty(ref _popupState, value);
    }

    /// <summary>
    /// State of <see cref="ChartAdapter.IsMagnetActive"/>
    /// </summary>
    public bool MagnetState
    {
        get => GetProperty(ref _magnetState);
        set => SetProperty(ref _magnetState, value);
    }

    /// <summary>
    /// Panel state
    /// </summary>
    public bool PanelState
    {
        get => GetProperty(ref _panelState);
        set => SetProperty(ref _panelState, value);
    }

    /// <summary>
    /// The parent chart view model, used only to check whether a plot exists before drawing starts.
    /// </summary>
    public ChartViewModel ChartViewModel { get; private set; }

    /// <summary>
    /// a link to the list of drawable elements in the UI
    /// </summary>
    public Popup Popup { get; set; }

    /// <summary>
    /// All available drawable elements
    /// </summary>
    public EnhancedObservableCollection<DrawnFigure> Figures { get; }

    /// <summary>
    /// Elements added to favorites
    /// </summary>
    public EnhancedObservableCollection<DrawnFigure> FavoriteFigures { get; }

    /// <summary>
    /// Adapter that performs all drawing, cancelling, clearing and snapping on the chart.
    /// </summary>
    public ChartAdapter ChartAdapter { get; }

    /// <summary>
    /// The construction order matters: Figures must be filled before the favourites are read, so
    /// the matching catalogue entries can be flagged.
    /// </summary>
    public DrawingPanelViewModel(ILogger<DrawingPanelViewModel> logger, ChartViewModel parentViewModel,
        ChartAdapter chartAdapter)
    {
        _logger = logger;
        ChartViewModel = parentViewModel;
        AddFigureToFavorite = new RelayCommand(AddToFavorite);
        ChartAdapter = chartAdapter;
        Figures = new EnhancedObservableCollection<DrawnFigure>();

        // The list order is the order the tools appear in Figures; the second key sets each tool's
        // group, and tools may share an icon, as Ruler and DateAndPriceRange both do.
        var drawnFigures = new List<DrawnFigure>
        {
            BuildFigure(TranslationKey.Cursor, TranslationKey.Other, DrawElementType.Cursor, ButtonIcons.CursorIcon),
            BuildFigure(TranslationKey.Crosshair, TranslationKey.Other, DrawElementType.Crosshair, ButtonIcons.CrosshairIcon),
            BuildFigure(TranslationKey.DraggableCrosshair, TranslationKey.Other, DrawElementType.DraggableCrosshair, ButtonIcons.DraggableCrosshairIcon),
            BuildFigure(TranslationKey.Annotation, TranslationKey.Other, DrawElementType.Annotation, ButtonIcons.AnnotationIcon),
            BuildFigure(TranslationKey.Ruler, TranslationKey.Other, DrawElementType.Ruler, ButtonIcons.Measure),
            BuildFigure(TranslationKey.DateAndPriceRange, TranslationKey.Other, DrawElementType.DatePriceRange, ButtonIcons.Measure),
            BuildFigure(TranslationKey.Arrow, TranslationKey.Other, DrawElementType.Arrow, ButtonIcons.Arrow),
            BuildFigure(TranslationKey.HorizontalLine, TranslationKey.Other, DrawElementType.HorizontalLine, ButtonIcons.HorizontalLine),
            BuildFigure(TranslationKey.VerticalLine, TranslationKey.Other, DrawElementType.VerticalLine, ButtonIcons.VerticalLine),
            BuildFigure(TranslationKey.TrendLine, TranslationKey.LinesGroupName, DrawElementType.TrendLine, ButtonIcons.TrendLine),
            BuildFigure(TranslationKey.PriceRange, TranslationKey.ShapesGroupName, DrawElementType.PriceRange, ButtonIcons.PriceRange),
            BuildFigure(TranslationKey.DateRange, TranslationKey.ShapesGroupName, DrawElementType.DateRange, ButtonIcons.DateRange),
            BuildFigure(TranslationKey.FilledRectangle, TranslationKey.ShapesGroupName, DrawElementType.FilledRectangle, ButtonIcons.FilledRectangleIcon),
            BuildFigure(TranslationKey.FilledCube, TranslationKey.ShapesGroupName, DrawElementType.FilledCube, ButtonIcons.FilledCubeIcon),
            BuildFigure(TranslationKey.Rectangle, TranslationKey.ShapesGroupName, DrawElementType.Rectangle, ButtonIcons.Rectangle),
            BuildFigure(TranslationKey.Maui, TranslationKey.Vector, DrawElementType.Maui, ButtonIcons.MauiIcon),
            BuildFigure(TranslationKey.Median, TranslationKey.Vector, DrawElementType.Median, ButtonIcons.MedianIcon),
            BuildFigure(TranslationKey.FibRetracement, TranslationKey.Vector, DrawElementType.FibRetracement, ButtonIcons.FibonacciRetracement),
            BuildFigure(TranslationKey.CyclicLines, TranslationKey.Vector, DrawElementType.CyclicLines, ButtonIcons.CyclicLines)
        };

        Figures.InitializeRange(drawnFigures);
        // The favourites are separate DrawnFigure instances from the catalogue entries, linked
        // only by DrawElementType.
        FavoriteFigures = ReadFavoriteFigures();

        foreach (var favoriteFigure in FavoriteFigures)
        {
            // Marks the matching catalogue entry, so the full list shows which tools are
            // favourites; a saved type with no catalogue entry is skipped.
            var figure = Figures.FirstOrDefault(x => x.DrawElementType == favoriteFigure.DrawElementType);
            if (figure != null)
                figure.AddedToFavorite = true;
        }

        RemoveAllFiguresCommand = new RelayCommand(_ => { ChartAdapter.ClearPlottableList(); });

        // Stores the value returned by EnableSnap directly in the backing field, so this line
        // raises no property-changed notification itself.
        EnableMagnetCommand = new RelayCommand(_ => { _magnetState = ChartAdapter.EnableSnap(); });
        // Both event subscriptions made here are removed in Dispose.
        ChartAdapter.MagnetEnabled += OnMagnetStateChanged;

        L.Instance.LocalizationChanged += OnLocalizationChanged;

        _logger.LogInformation("DrawingPanelViewModel Initialized");
    }

    private void OnLocalizationChanged()
    {
        // Re-raises the collection so the bound localized Name and GroupName values are shown in
        // the new language.
        Figures?.Refresh();
    }

    private void OnMagnetStateChanged()
    {
        // The event carries no value, so the new state is the opposite of the previous one, and
        // the change is set through the property so bindings are notified.
        MagnetState = !_magnetState;
    }

    /// <summary>
    /// Returns an empty collection when the stored setting is an empty string or deserializes to
    /// null.
    /// </summary>
    private EnhancedObservableCollection<DrawnFigure> ReadFavoriteFigures()
    {
        var favoriteFigures = Properties.Settings.Default.FavoriteFiguresJSON != string.Empty
            ? JsonSerializer.Deserialize<EnhancedObservableCollection<DrawnFigure>>(
                Properties.Settings.Default.FavoriteFiguresJSON)
            : new EnhancedObservableCollection<DrawnFigure>();

        // Deserialize returns null when the stored JSON is the literal null.
        if (favoriteFigures == null)
            return new EnhancedObservableCollection<DrawnFigure>();
        // The deserialized items have no click command because ClickCommand is JSON-ignored, so
        // each one is rebuilt with a command that calls FigureOnClick for its DrawElementType and
        // is flagged as a favourite.
        return new EnhancedObservableCollection<DrawnFigure>(
            from x in favoriteFigures
            select new DrawnFigure(_ => FigureOnClick(x.DrawElementType), x.NameTranslationKey, x.ButtonIcon,
                x.GroupNameTranslationKey, x.DrawElementType)
            {
                AddedToFavorite = true
            });
    }

    private void WriteFavoriteFigures()
    {
        // Only the non-ignored members are stored: the two translation keys, ButtonIcon,
        // DrawElementType and AddedToFavorite; IsDrawing, ClickCommand and the localized names are
        // left out.
        Properties.Settings.Default.FavoriteFiguresJSON = JsonSerializer.Serialize(FavoriteFigures);
        Properties.Settings.Default.Save();
    }

    /// <summary>
    /// The lambda captures elementType, so each button starts the tool it was built for, whatever
    /// command parameter it receives.
    /// </summary>
    private DrawnFigure BuildFigure(TranslationKey nameTranslationKey, TranslationKey groupName, DrawElementType elementType,
        ButtonIcons buttonIcon) => new(_ =>
    {
        FigureOnClick(elementType);
    }, nameTranslationKey, buttonIcon, groupName, elementType);

    private void AddFigure(TranslationKey nameTranslationKey, TranslationKey groupName, DrawElementType elementType,
        ButtonIcons buttonIcon) => Figures.Add(
        new DrawnFigure(_ =>
        {
            FigureOnClick(elementType);
        }, nameTranslationKey, buttonIcon, groupName, elementType));

    /// <summary>
    /// Adds a item to bookmarks
    /// </summary>
    /// <param name="figure"></param>
    private void AddToFavorite(object figure)
    {
        _logger.LogInformation($"{nameof(AddToFavorite)} executed");
        // Favourites are matched by DrawElementType rather than by instance, so passing either the
        // catalogue entry or the favourite copy of a tool removes it; for example, invoking the
        // command twice with the Ruler entry adds it and then removes it.
        if (figure is DrawnFigure figureToAdd)
        {
            var figureToRemove = FavoriteFigures.FirstOrDefault(x => x.DrawElementType == figureToAdd.DrawElementType);
            if (figureToRemove != null)
            {
                _logger.LogInformation("Figure removed from favorite");
                FavoriteFigures.Remove(figureToRemove);
            }
            else
            {
                // The catalogue instance itself is added, so the same object then appears in both
                // collections.
                FavoriteFigures.Add(figureToAdd);
                _logger.LogInformation("Figure add to favorite");
            }

            // Settings are saved after every toggle, not only on Dispose.
            WriteFavoriteFigures();
        }
    }

    /// <summary>
    /// Responsible for initializing the drawing panel
    /// </summary>
    private void InitializePlot()
    {
        _logger.LogInformation($"{nameof(InitializePlot)} executed (_isInitialized = {{}})", _isInitialized);
        if (_isInitialized)
            return;
        // TryGetPlot's plot output is discarded; only its success is recorded.
        _isInitialized = ChartViewModel.TryGetPlot(out _);
    }

    /// <summary>
    /// Common method for drawing element button processing
    /// </summary>
    /// <param name="drawElementType">drawable element</param>
    private void FigureOnClick(DrawElementType drawElementType)
    {
        _logger.LogInformation($"{nameof(FigureOnClick)} executed");
        // Runs on every click so that drawing becomes possible as soon as the plot exists.
        InitializePlot();
        // If there is no active figure, we will start it
        if (!_isDrawingInProgress)
        {
            _logger.LogInformation($"{nameof(FigureOnClick)}: IsInitialized = {{}}", _isInitialized);
            // When the plot is not ready, nothing starts and no handlers are attached, but the
            // popup is still closed below.
            if (_isInitialized == true)
            {
                ChartAdapter.StartDraw(drawElementType);
                _isDrawingInProgress = true;
                // Subscribed on every successful start and removed in OnDrawingEnded.
                Application.Current.MainWindow.KeyDown += MainWindowOnKeyDown; // Subscribe to key down event
                ChartAdapter.OnDrawingEnded += OnDrawingEnded;

                // Only favourite tools get a tracked index and the IsDrawing highlight; for other
                // tools the index stays -1.
                _drawingFigureIndex = FavoriteFigures.ToList().FindIndex(x => x.DrawElementType == drawElementType);
                // Chaging IsDrawing to true
                if (_drawingFigureIndex != -1)
                {
                    FavoriteFigures[_drawingFigureIndex].IsDrawing = true;
                }
            }

            // Closes the tool list after any click made while no drawing is active.
            PopupState = false;
        }
        else
        {
            // If the element is currently being drawn, we will complete the drawing
            if (ChartAdapter.CurrentDrawElement == drawElementType)
            {
                _logger.LogInformation("Drawing canceled before starting draw");
                // Clicking the active tool again therefore works as a toggle that stops it.
                ChartAdapter.CancelDrawing();
            }
            else
            {
                _logger.LogInformation("Drawing canceled before starting draw");
                // Switching tools: the current drawing is cancelled, and the recursive call starts
                // the newly chosen tool once OnDrawingEnded has cleared _isDrawingInProgress.
                ChartAdapter.CancelDrawing();
                FigureOnClick(drawElementType);
            }
        }
    }

    /// <summary>
    /// Canceling item drawing on Escape key press
    /// </summary>
    private void MainWindowOnKeyDown(object sender, KeyEventArgs e)
    {
        // Escape is ignored when the adapter reports no current element.
        if (e.Key == Key.Escape && ChartAdapter.CurrentDrawElement != DrawElementType.None)
            ChartAdapter.CancelDrawing();
    }

    /// <summary>
    /// Processing the end of figure drawing
    /// </summary>
    private void OnDrawingEnded()
    {
        _logger.LogInformation($"{nameof(OnDrawingEnded)} executed (_drawingFigureIndex = {{}})",
            _drawingFigureIndex);
        // The guard makes repeated notifications harmless: only the first one after a start resets
        // state and detaches handlers.
        if (_isDrawingInProgress)
        {
            // The bounds check covers a favourite removed while its drawing was running; for
            // example, an index of 3 with only 3 favourites left is skipped instead of throwing.
            if (_drawingFigureIndex != -1 && _drawingFigureIndex <= FavoriteFigures.Count - 1)
                FavoriteFigures[_drawingFigureIndex].IsDrawing = false;
            _drawingFigureIndex = -1;
            _isDrawingInProgress = false;
            // Mirrors the two subscriptions made in FigureOnClick, so each start adds exactly one
            // handler of each kind.
            Application.Current.MainWindow.KeyDown -= MainWindowOnKeyDown;
            ChartAdapter.OnDrawingEnded -= OnDrawingEnded;
        }
    }

    public override void Dispose()
    {
        // Saves the favourites a last time, then detaches from the localization and magnet events
        // attached in the constructor.
        WriteFavoriteFigures();
        L.Instance.LocalizationChanged -= OnLocalizationChanged;
        ChartAdapter.MagnetEnabled -= OnMagnetStateChanged;
        _logger.LogInformation("DrawingPanelViewModel disposed");
    }
}

/// <summary>
/// One drawing-tool entry, shared by the catalogue and the favourites list; its translation keys
/// and tool type are serialized, and its click command and drawing highlight are rebuilt or reset
/// at runtime.
/// </summary>
public class DrawnFigure : DynamicLocalizedNotifyPropertyChangedBase
{
    private bool _addedToFavorite;
    private bool _isDrawing;

    /// <summary>
    /// Responsible for connecting translation support to the class.
    /// </summary>
    public DrawnFigure()
    {
    }

    /// <summary>
    /// Chains to the private constructor, which sets the same two keys again; a null onClick leaves
    /// ClickCommand null, while any other action gets a command that can always execute.
    /// </summary>
    public DrawnFigure(Action<object> onClick, TranslationKey nameTranslationKey, ButtonIcons icon,
        TranslationKey groupNameTranslationKey = TranslationKey.None,
        DrawElementType drawElementType = DrawElementType.None) 
        : this(nameTranslationKey, groupNameTranslationKey)
    {
        NameTranslationKey = nameTranslationKey;
        GroupNameTranslationKey = groupNameTranslationKey;
        ClickCommand = onClick != null ? new RelayCommand(onClick, _ => true) : null;
        ButtonIcon = icon;
        DrawElementType = drawElementType;
    }

    private DrawnFigure(TranslationKey nameTranslationKey, TranslationKey groupNameTranslationKey)
    {
        NameTranslationKey = nameTranslationKey;
        GroupNameTranslationKey = groupNameTranslationKey;
    }

    /// <summary>
    /// Element name. Used in translation support
    /// </summary>
    [JsonInclude]
    public TranslationKey NameTranslationKey { get; private set; }

    /// <summary>
    /// Element group. Used in translation support
    /// </summary>
    [JsonInclude]
    public TranslationKey GroupNameTranslationKey { get; private set; }

    /// <summary>
    /// Element name
    /// </summary>
    [JsonIgnore]
    [LocalizedProperty]
    public string Name => L[NameTranslationKey];

    /// <summary>
    /// Group name
    /// </summary>
    [JsonIgnore]
    [LocalizedProperty]
    public string GroupName => L[GroupNameTranslationKey];

    /// <summary>
    /// Entry Command
    /// </summary>
    [JsonIgnore] public ICommand ClickCommand { get; set; }

    /// <summary>
    /// Button icon
    /// </summary>
    public ButtonIcons ButtonIcon { get; set; }

    /// <summary>
    /// The tool type is the key used to match favourites against the catalogue and to start
    /// drawing.
    /// </summary>
    public DrawElementType DrawElementType { get; set; }

    /// <summary>
    /// Status of the element at the time of drawing
    /// </summary>
    [JsonIgnore]
    public bool IsDrawing
    {
        get => _isDrawing;
        set => SetProperty(ref _isDrawing, value);
    }

    /// <summary>
    /// Flag characterizing if the element is present in the favorites
    /// </summary>
    public bool AddedToFavorite
    {
        get => _addedToFavorite;
        set => SetProperty(ref _addedToFavorite, value);
    }

    public override bool Equals(object obj)
    {
        return obj is DrawnFigure figure && figure == this;
    }

    public override int GetHashCode()
    {
        // Because the hash includes IsDrawing, AddedToFavorite and the command, it changes when
        // those values change, so an instance should not be mutated while it is held in a hashed
        // collection.
        return
            HashCode.Combine(
                _addedToFavorite,
                _isDrawing,
                ClickCommand,
                (int)ButtonIcon,
                (int)DrawElementType,
                (int)NameTranslationKey,
                (int)GroupNameTranslationKey);
    }
}
