/*
 * Code-behind for a searchable currency-pair overlay list whose data context is a
 * SymbolSearchHelper. Keys pressed anywhere in the control move a row index through the list, and
 * Enter runs the helper's pair-clicked command. Mouse movement over rows takes over the same
 * index, unless a keyboard, scroll or text change has just turned mouse navigation off. Scrolling
 * near the bottom asks the helper for the next page, and the helper's events reset the scroll
 * position and show or hide a filters panel. That panel sits in a Border built in code, which the
 * Placement property moves between grid columns.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using JalbeDex.ApplicationCore.Localization.Enums;
using JalbeDex.ApplicationCore.Localization.Services;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.Presentation.ViewModels.Base;

namespace JalbeDex.Presentation.Controls.Overlay;

/// <summary>
///     Interaction logic for PairOverlayMenuContent.xaml
/// </summary>
public partial class PairOverlayMenuContent : UserControl
{
    /// <summary>
    /// Defaults to Right. Every change re-runs the border placement through OnPlacementChanged.
    /// </summary>
    public static readonly DependencyProperty PlacementProperty = DependencyProperty.Register(
        nameof(Placement),
        typeof(PlacementMode),
        typeof(PairOverlayMenuContent),
        new PropertyMetadata(PlacementMode.Right, OnPlacementChanged));

    /// <summary>
    /// Maps each symbol status to the translation key for a status-dot tooltip. A status missing
    /// from this table makes the indexer in UIElement_OnMouseEnter throw KeyNotFoundException.
    /// </summary>
    private static readonly IReadOnlyDictionary<CommonSymbolStatus, TranslationKey> _translations =
        new Dictionary<CommonSymbolStatus, TranslationKey>
        {
            { CommonSymbolStatus.Unknown, TranslationKey.CommonSymbolStatusUnknown },
            { CommonSymbolStatus.Active, TranslationKey.CommonSymbolStatusActive },
            { CommonSymbolStatus.NotTrading, TranslationKey.CommonSymbolStatusInactive },
            { CommonSymbolStatus.PreLaunch, TranslationKey.CommonSymbolStatusUpcoming },
            { CommonSymbolStatus.Trading, TranslationKey.CommonSymbolStatusTrading },
            { CommonSymbolStatus.Suspended, TranslationKey.CommonSymbolStatusSuspended },
            { CommonSymbolStatus.Break, TranslationKey.CommonSymbolStatusBreak },
            { CommonSymbolStatus.PreTrading, TranslationKey.CommonSymbolStatusPreTrading },
            { CommonSymbolStatus.Listed, TranslationKey.CommonSymbolStatusListed },
            { CommonSymbolStatus.Delisted, TranslationKey.CommonSymbolStatusDelisted },
            { CommonSymbolStatus.ForceClose, TranslationKey.CommonSymbolStatusForceClose },
            { CommonSymbolStatus.MarginTrade, TranslationKey.CommonSymbolStatusMarginTrade },
            { CommonSymbolStatus.NotOnline, TranslationKey.CommonSymbolStatusNotOnline },
            { CommonSymbolStatus.PreOpen, TranslationKey.CommonSymbolStatusPreOpen },
            { CommonSymbolStatus.PreSettle, TranslationKey.CommonSymbolStatusPreSettlement },
            { CommonSymbolStatus.PostOnly, TranslationKey.CommonSymbolStatusPostOnly },
        };

    /// <summary>
    /// One-shot timer: each tick stops the timer, clears the row index and focuses the search box,
    /// 20 ms after a load.
    /// </summary>
    private readonly DispatcherTimer _focusTimer;
    private Border? _dynamicBorder;
    /// <summary>
    /// Set false after arrow keys, scrolling, paging or typing. The next mouse move over a row only
    /// sets it back to true, so that move does not take the selection.
    /// </summary>
    private bool _enableMouseNavigation;
    private PairOverlayMenuFilters? _filters;
    /// <summary>
    /// Index of the keyboard-selected row in the list, or -1 when focus belongs to the search box.
    /// </summary>
    private int _selectedIndex = -1;
    private SymbolSearchHelper? _symbolSearchHelper;

    public PairOverlayMenuContent()
    {
        InitializeComponent();
        // Runs after InitializeComponent because it casts Content to the XAML Grid and adds the
        // filters border to it.
        UpdateBorderBasedOnPlacement();

        _focusTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(20) };
        _focusTimer.Tick += (s, args) =>
        {
            _focusTimer.Stop();
            _selectedIndex = -1;
            SearchTextBox.Focus();
        };

        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
        // Hooked on the whole control rather than only the text box, so arrows and Enter also work
        // while a row holds focus.
        PreviewKeyDown += SearchTextBox_OnPreviewKeyDown;
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
        base.OnMouseLeave(e);

        _selectedIndex = -1;
        SearchTextBox.Focus();
    }

    private void RowGrid_MouseUp(object sender, MouseButtonEventArgs e)
    {
        // A click on or inside an element tagged OpenSetButton is left to that element and does
        // not pick the pair.
        if (e.OriginalSource is DependencyObject source && IsClickOnOpenSetButton(source)) return;

        if (sender is not Grid grid || grid.DataContext is not CurrencyPair currencyPair)
            return;

        var helper = ItemsControl?.DataContext as SymbolSearchHelper;
        if (helper?.CurrencyPairClickedCommand == null)
            return;

        helper.CurrencyPairClickedCommand.Execute(currencyPair);
    }

    /// <summary>
    /// Walks up the visual tree from the clicked element. Returns true at the first element, itself
    /// included, whose Tag reads OpenSetButton, and false once the root is passed.
    /// </summary>
    private static bool IsClickOnOpenSetButton(DependencyObject element)
    {
        while (element != null)
        {
            if (element is FrameworkElement frameworkElement && frameworkElement.Tag?.ToString() == "OpenSetButton")
                return true;
            element = VisualTreeHelper.GetParent(element);
        }

        return false;
    }

    private void ItemGrid_OnMouseMove(object sender, MouseEventArgs e)
    {
        if (!_enableMouseNavigation)
        {
            _enableMouseNavigation = true;
            return;
        }

        // A row that already holds keyboard focus is skipped, so repeated moves inside it do not
        // refocus it.
        if (sender is not Grid grid || grid.IsKeyboardFocusWithin) return;

        if (grid.DataContext is null)
            return;

        var items = ItemsControl;
        if (items == null) return;

        // The row's data item gives its position. If the item is not found (-1), the index stays
        // as it was.
        var index = items.Items.IndexOf(grid.DataContext);
        if (index >= 0) _selectedIndex = index;

        grid.Focus();
    }

    private void SearchTextBox_OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        switch (e.Key)
        {
            case Key.Down:
                UpdateSelection(true);
                e.Handled = true;
                break;
            case Key.Enter:
                ExecuteSelectedItemCommand();
                e.Handled = true;
                break;
            case Key.Up:
                UpdateSelection(false);
                e.Handled = true;
                break;
            default:
                // Any other key while a row is selected drops the selection and returns focus to
                // the search box, so typing lands in the text.
                if (_selectedIndex != -1)
                {
                    _selectedIndex = -1;
                    SearchTextBox.Focus();
                }

                break;
        }
    }

    private void UpdateSelection(bool isDown)
    {
        _enableMouseNavigation = false;

        // Needs at least one pair. rowCount holds the count for the wrap-around below.
        if (DataContext is not SymbolSearchHelper { CurrencyPairs.Count: > 0 and var rowCount }) return;

        // Down wraps: with 3 rows, index 2 goes to 0 and -1 goes to 0. Up only decrements, so from
        // row 0 it reaches -1 and focus goes back to the search box.
        if (isDown)
            _selectedIndex = (_selectedIndex + 1) % rowCount;
        else
            _selectedIndex--;

        if (_selectedIndex < 0)
        {
            _selectedIndex = -1;
            SearchTextBox.Focus();
            return;
        }

        var items = ItemsControl;
        if (items == null)
            return;

        // ContainerFromIndex returns null while the row's container is not generated. The code
        // then scrolls to an offset equal to the index and tries once more, and does nothing if
        // the container is still missing.
        var presenter = items.ItemContainerGenerator.ContainerFromIndex(_selectedIndex) as ContentPresenter;
        if (presenter == null)
        {
            ScrollViewer.ScrollToVerticalOffset(_selectedIndex);
            presenter = items.ItemContainerGenerator.ContainerFromIndex(_selectedIndex) as ContentPresenter;
        }

        if (presenter != null)
        {
            // The row gets focus without a focus rectangle, and BringIntoView keeps it visible.
            presenter.FocusVisualStyle = null;
            presenter.Focusable = true;
            presenter.Focus();
            presenter.BringIntoView();
        }
    }

    private void ExecuteSelectedItemCommand()
    {
        if (DataContext is not SymbolSearchHelper { CurrencyPairs.Count: > 0 } helper)
            return;

        // With no valid row selected, Enter picks the first pair: index -1 with 5 pairs runs the
        // command for pair 0.
        var selectedPair = _selectedIndex >= 0 && _selectedIndex < helper.CurrencyPairs.Count
            ? helper.CurrencyPairs[_selectedIndex]
            : helper.CurrencyPairs[0];

        if (helper.CurrencyPairClickedCommand.CanExecute(selectedPair))
            helper.CurrencyPairClickedCommand.Execute(selectedPair);

        // A synthetic left-button MouseUp is raised from the ItemsControl after the command,
        // whether or not CanExecute allowed it, so MouseUp handlers above it react as they would
        // to a click.
        ItemsControl.RaiseEvent(
            new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left) { RoutedEvent = MouseUpEvent, Source = ItemsControl }
        );
    }

    #region Events

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        SearchTextBox.Text = string.Empty;
        _focusTimer.Start();

        // OnUnloaded removes these subscriptions. The helper is only picked up if the data context
        // is already set at load time.
        if (DataContext is SymbolSearchHelper symbolSearchHelper)
        {
            _symbolSearchHelper = symbolSearchHelper;
            _symbolSearchHelper.SearchRestored += OnSearchRestored;
            _symbolSearchHelper.PropertyChanged += SymbolSearchHelperPropertyChanged;


            // Syncs the filters panel with the helper's current flag, because PropertyChanged only
            // reports later changes.
            if (_dynamicBorder != null)
                _dynamicBorder.Visibility = _symbolSearchHelper.IsFiltersVisible ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    private void SymbolSearchHelperPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (_symbolSearchHelper == null || _dynamicBorder == null)
            return;

        if (e.PropertyName == nameof(SymbolSearchHelper.IsFiltersVisible))
            _dynamicBorder.Visibility = _symbolSearchHelper.IsFiltersVisible ? Visibility.Visible : Visibility.Collapsed;
    }


    private void OnUnloaded(object? o, EventArgs eventArgs)
    {
        if (_symbolSearchHelper == null)
            return;

        _symbolSearchHelper.SearchRestored -= OnSearchRestored;
        _symbolSearchHelper.PropertyChanged -= SymbolSearchHelperPropertyChanged;
    }

    private void OnSearchRestored(object? o, EventArgs eventArgs)
    {
        ScrollViewer.ScrollToTop();
    }

    #endregion

    #region Paging

    private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        _enableMouseNavigation = false;

        // Paging starts only for a ScrollViewer within 150 units of its bottom. With a scrollable
        // height of 1000, offset 800 stays idle and offset 900 loads.
        if (e.OriginalSource is not ScrollViewer sv || Math.Abs(sv.VerticalOffset - sv.ScrollableHeight) > 150)
            return;

        if (DataContext is not SymbolSearchHelper symbolSearchHelper)
            return;

        // The handler is attached before the page request, which is not awaited. It detaches
        // itself on the first collection change.
        symbolSearchHelper.CurrencyPairs.CollectionChanged += CurrencyPairsOnCollectionChanged;
        symbolSearchHelper.LoadNextPageAsync(false);
    }

    private void CurrencyPairsOnCollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // Detaches itself through the sender, so it runs once per subscription, then hands focus
        // back to the search box.
        if (sender is System.Collections.Specialized.INotifyCollectionChanged icc)
            icc.CollectionChanged -= CurrencyPairsOnCollectionChanged;

        _enableMouseNavigation = false;
        SearchTextBox.Focus();
    }

    #endregion

    #region Search

    private void TextBoxBase_OnTextChanged(object sender, TextChangedEventArgs e)
    {
        _selectedIndex = -1;
        _enableMouseNavigation = false;
        ScrollViewer.ScrollToTop();
    }

    #endregion

    #region Visualisation

    /// <summary>
    /// The Border is created once around a new PairOverlayMenuFilters and reused. Each call
    /// detaches it and re-adds it in column 0 for Left, or column 2 for Right and every other mode.
    /// </summary>
    private void UpdateBorderBasedOnPlacement()
    {
        // Remove _dynamicBorder from its current parent if it exists
        if (_dynamicBorder != null)
            ((Grid)Content).Children.Remove(_dynamicBorder);

        // Create a new Border instance if _dynamicBorder is null
        _dynamicBorder ??= new Border
        {
            Child = _filters = new PairOverlayMenuFilters(),
            VerticalAlignment = VerticalAlignment.Top
        };

        // Apply Border properties based on Placement
        switch (Placement)
        {
            case PlacementMode.Left:
                Grid.SetColumn(_dynamicBorder, 0);
                break;
            case PlacementMode.Right:
                Grid.SetColumn(_dynamicBorder, 2);
                break;
            default:
                Grid.SetColumn(_dynamicBorder, 2);
                break;
        }

        // Add the Border to the UserControl's Content
        ((Grid)Content).Children.Add(_dynamicBorder);
    }

    private static void OnPlacementChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        (d as PairOverlayMenuContent)?.UpdateBorderBasedOnPlacement();
    }

    public PlacementMode Placement
    {
        get => (PlacementMode)GetValue(PlacementProperty);
        set => SetValue(PlacementProperty, value);
    }

    #endregion

    private void UIElement_OnMouseEnter(object sender, MouseEventArgs e)
    {
        if (sender is not System.Windows.Shapes.Ellipse ellipse)
            return;

        // The tooltip is built on the first hover and then kept for that ellipse.
        if (ellipse.ToolTip != null) return;

        if (ellipse.DataContext is not CurrencyPair pair)
            return;

        var tooltip = new ToolTip { Content = L.Instance[_translations[pair.Status]] };
        ellipse.ToolTip = tooltip;
    }
}
