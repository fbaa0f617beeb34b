// Stand-in for Dragablz's TabablzControl (package not served): a TabControl whose tab headers can
// be dragged. A drop inside the control reorders the tabs through HeaderItemsOrganiser; a drop
// outside its window tears the tab off into a new host made by the InterTabController's client.
// Its template (Themes/Generic.xaml) puts an add button after the headers, shown by
// ShowDefaultAddButton, which adds an item made by NewItemFactory and selects it.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://dragablz.net/winfx/xaml/dragablz", "Dragablz")]
[assembly: XmlnsPrefix("http://dragablz.net/winfx/xaml/dragablz", "dragablz")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace Dragablz;

public class TabablzControl : TabControl
{
    public static readonly DependencyProperty HeaderItemsOrganiserProperty =
        DependencyProperty.Register(nameof(HeaderItemsOrganiser), typeof(IItemsOrganiser), typeof(TabablzControl),
            new PropertyMetadata(null));

    public static readonly DependencyProperty InterTabControllerProperty =
        DependencyProperty.Register(nameof(InterTabController), typeof(InterTabController), typeof(TabablzControl),
            new PropertyMetadata(null, OnInterTabControllerChanged));

    public static readonly DependencyProperty NewItemFactoryProperty =
        DependencyProperty.Register(nameof(NewItemFactory), typeof(Func<object>), typeof(TabablzControl),
            new PropertyMetadata(null));

    public static readonly DependencyProperty ShowDefaultAddButtonProperty =
        DependencyProperty.Register(nameof(ShowDefaultAddButton), typeof(bool), typeof(TabablzControl),
            new PropertyMetadata(false));

    /// <summary>Run by the template's add button.</summary>
    public static readonly RoutedCommand AddItemCommand = new(nameof(AddItemCommand), typeof(TabablzControl));

    private DragablzItem? _dragItem;
    private Point _dragStart;
    private bool _isDragging;

    public IItemsOrganiser? HeaderItemsOrganiser
    {
        get => (IItemsOrganiser?)GetValue(HeaderItemsOrganiserProperty);
        set => SetValue(HeaderItemsOrganiserProperty, value);
    }

    public InterTabController? InterTabController
    {
        get => (InterTabController?)GetValue(InterTabControllerProperty);
        set => SetValue(InterTabControllerProperty, value);
    }

    public Func<object>? NewItemFactory
    {
        get => (Func<object>?)GetValue(NewItemFactoryProperty);
        set => SetValue(NewItemFactoryProperty, value);
    }

    public bool ShowDefaultAddButton
    {
        get => (bool)GetValue(ShowDefaultAddButtonProperty);
        set => SetValue(ShowDefaultAddButtonProperty, value);
    }

    static TabablzControl()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(TabablzControl), new FrameworkPropertyMetadata(typeof(TabablzControl)));
    }

    public TabablzControl()
    {
        CommandBindings.Add(new CommandBinding(AddItemCommand, (_, _) => AddNewItem()));
    }

    private void AddNewItem()
    {
        if (NewItemFactory?.Invoke() is not { } item)
            return;
        AddItem(this, item);
        SelectedItem = item;
    }

    protected override DependencyObject GetContainerForItemOverride() => new DragablzItem();

    protected override bool IsItemItsOwnContainerOverride(object item) => item is DragablzItem;

    // The controller joins the logical tree so that its bindings see this control's DataContext.
    private static void OnInterTabControllerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (TabablzControl)d;
        if (e.OldValue is InterTabController oldController)
            control.RemoveLogicalChild(oldController);
        if (e.NewValue is InterTabController newController)
            control.AddLogicalChild(newController);
    }

    protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        base.OnPreviewMouseLeftButtonDown(e);
        _dragItem = FindHeader(e.OriginalSource as DependencyObject);
        _dragStart = e.GetPosition(this);
        _isDragging = false;
    }

    protected override void OnPreviewMouseMove(MouseEventArgs e)
    {
        base.OnPreviewMouseMove(e);
        if (_dragItem is null || e.LeftButton != MouseButtonState.Pressed)
            return;

        var delta = e.GetPosition(this) - _dragStart;
        if (!_isDragging
            && (Math.Abs(delta.X) >= SystemParameters.MinimumHorizontalDragDistance
                || Math.Abs(delta.Y) >= SystemParameters.MinimumVerticalDragDistance))
        {
            _isDragging = true;
            CaptureMouse();
        }
    }

    protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
    {
        base.OnPreviewMouseLeftButtonUp(e);
        var dragItem = _dragItem;
        var wasDragging = _isDragging;
        _dragItem = null;
        _isDragging = false;
        if (IsMouseCaptured)
            ReleaseMouseCapture();
        if (dragItem is null || !wasDragging)
            return;

        var window = Window.GetWindow(this);
        var inWindow = window is not null
            && new Rect(0, 0, window.ActualWidth, window.ActualHeight).Contains(e.GetPosition(window));

        if (inWindow || InterTabController?.InterTabClient is null)
            CompleteReorder(dragItem, e.GetPosition(dragItem.Parent as UIElement ?? this));
        else
            TearOff(dragItem, PointToScreen(e.GetPosition(this)));
        e.Handled = true;
    }

    /// <summary>
    /// The dragged header takes the drop point as its place; the organiser sets the logical order.
    /// </summary>
    private void CompleteReorder(DragablzItem dragItem, Point dropPoint)
    {
        var items = Enumerable.Range(0, Items.Count)
            .Select(i => ItemContainerGenerator.ContainerFromIndex(i))
            .OfType<DragablzItem>()
            .ToList();
        for (var i = 0; i < items.Count; i++)
            items[i].LogicalIndex = i;

        dragItem.DropLocation = dropPoint;
        try
        {
            var organiser = HeaderItemsOrganiser ?? new StackOrganiser(TabStripPlacement is Dock.Left or Dock.Right
                ? Orientation.Vertical : Orientation.Horizontal);
            // There is no separate header items control in this stand-in, so no requestor is given.
            organiser.OrganiseOnDragCompleted(null!, RenderSize, items.Where(i => i != dragItem).ToList(), dragItem);
        }
        finally
        {
            dragItem.DropLocation = null;
        }

        // Without an organiser that reorders the source itself, the items follow the logical order.
        if (HeaderItemsOrganiser is null)
        {
            var selected = SelectedItem;
            var ordered = items.OrderBy(i => i.LogicalIndex).Select(i => ItemContainerGenerator.ItemFromContainer(i)).ToList();
            var list = ItemsSource as IList ?? Items;
            for (var i = 0; i < ordered.Count; i++)
            {
                var oldIndex = list.IndexOf(ordered[i]);
                if (oldIndex == i)
                    continue;
                list.RemoveAt(oldIndex);
                list.Insert(i, ordered[i]);
            }
            SelectedItem = selected;
        }
    }

    private void TearOff(DragablzItem dragItem, Point screenPoint)
    {
        var controller = InterTabController!;
        var client = controller.InterTabClient!;
        var item = ItemContainerGenerator.ItemFromContainer(dragItem);
        if (item == DependencyProperty.UnsetValue)
            return;

        var host = client.GetNewHost(client, controller.Partition!, this);
        RemoveItem(this, item);
        AddItem(host.TabablzControl, item);
        host.TabablzControl.SelectedItem = item;

        host.Container.Left = screenPoint.X;
        host.Container.Top = screenPoint.Y;
        host.Container.Show();
        host.Container.Activate();

        if (Items.Count == 0 && Window.GetWindow(this) is { } window
            && client.TabEmptiedHandler(this, window) == TabEmptiedResponse.CloseWindowOrLayoutBranch)
        {
            window.Close();
        }
    }

    private static void RemoveItem(TabablzControl control, object item)
    {
        if (control.ItemsSource is IList list)
            list.Remove(item);
        else
            control.Items.Remove(item);
    }

    private static void AddItem(TabablzControl control, object item)
    {
        if (control.ItemsSource is IList list)
            list.Add(item);
        else
            control.Items.Add(item);
    }

    // The selected tab's content is shown outside its DragablzItem, so only a press on a header
    // finds one.
    private DragablzItem? FindHeader(DependencyObject? source)
    {
        while (source is not null && source != this)
        {
            if (source is DragablzItem item)
                return item;
            source = source is Visual ? VisualTreeHelper.GetParent(source) : LogicalTreeHelper.GetParent(source);
        }
        return null;
    }
}
