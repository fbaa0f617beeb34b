// Stand-in for AvalonDock's DockingManager (Dirkster.AvalonDock, not served): shows a LayoutRoot
// as nested grids with splitters, and each pane as tabs. Items of DocumentsSource and
// AnchorablesSource become documents and tools of the layout, placed by the LayoutUpdateStrategy
// when it takes them, otherwise into the first pane of their kind. Floating windows and auto-hide
// sides are not shown: everything stays docked.
using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using AvalonDock.Controls;
using AvalonDock.Layout;

namespace AvalonDock;

public class DockingManager : Control
{
    public static readonly DependencyProperty LayoutProperty =
        DependencyProperty.Register(nameof(Layout), typeof(LayoutRoot), typeof(DockingManager),
            new PropertyMetadata(null, (d, e) => ((DockingManager)d).OnLayoutChanged((LayoutRoot?)e.OldValue, (LayoutRoot?)e.NewValue)));

    public static readonly DependencyProperty DocumentsSourceProperty =
        DependencyProperty.Register(nameof(DocumentsSource), typeof(IEnumerable), typeof(DockingManager),
            new PropertyMetadata(null, (d, e) => ((DockingManager)d).OnSourceChanged(e.OldValue as IEnumerable, e.NewValue as IEnumerable)));

    public static readonly DependencyProperty AnchorablesSourceProperty =
        DependencyProperty.Register(nameof(AnchorablesSource), typeof(IEnumerable), typeof(DockingManager),
            new PropertyMetadata(null, (d, e) => ((DockingManager)d).OnSourceChanged(e.OldValue as IEnumerable, e.NewValue as IEnumerable)));

    public static readonly DependencyProperty ActiveContentProperty =
        DependencyProperty.Register(nameof(ActiveContent), typeof(object), typeof(DockingManager),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((DockingManager)d).OnActiveContentChanged(e.NewValue)));

    public static readonly DependencyProperty LayoutItemTemplateProperty =
        DependencyProperty.Register(nameof(LayoutItemTemplate), typeof(DataTemplate), typeof(DockingManager),
            new PropertyMetadata(null, (d, _) => ((DockingManager)d).RebuildAll()));

    public static readonly DependencyProperty LayoutItemContainerStyleProperty =
        DependencyProperty.Register(nameof(LayoutItemContainerStyle), typeof(Style), typeof(DockingManager),
            new PropertyMetadata(null, (d, _) => ((DockingManager)d).RebuildAll()));

    public static readonly DependencyProperty LayoutItemContainerStyleSelectorProperty =
        DependencyProperty.Register(nameof(LayoutItemContainerStyleSelector), typeof(StyleSelector), typeof(DockingManager),
            new PropertyMetadata(null, (d, _) => ((DockingManager)d).RebuildAll()));

    private readonly ContentControl _host = new() { Focusable = false };
    private readonly Dictionary<LayoutContent, LayoutItem> _items = new();
    private bool _rebuildPending;

    public DockingManager()
    {
        AddVisualChild(_host);
        AddLogicalChild(_host);
        // A new manager starts with one empty document pane in a pane group.
        var layout = new LayoutRoot();
        layout.RootPanel.Children.Add(new LayoutDocumentPaneGroup { Children = { new LayoutDocumentPane() } });
        Layout = layout;
    }

    public LayoutRoot Layout
    {
        get => (LayoutRoot)GetValue(LayoutProperty);
        set => SetValue(LayoutProperty, value);
    }

    public ILayoutUpdateStrategy? LayoutUpdateStrategy { get; set; }

    public IEnumerable? DocumentsSource
    {
        get => (IEnumerable?)GetValue(DocumentsSourceProperty);
        set => SetValue(DocumentsSourceProperty, value);
    }

    public IEnumerable? AnchorablesSource
    {
        get => (IEnumerable?)GetValue(AnchorablesSourceProperty);
        set => SetValue(AnchorablesSourceProperty, value);
    }

    public object? ActiveContent
    {
        get => GetValue(ActiveContentProperty);
        set => SetValue(ActiveContentProperty, value);
    }

    /// <summary>Template of the content objects shown in the panes.</summary>
    public DataTemplate? LayoutItemTemplate
    {
        get => (DataTemplate?)GetValue(LayoutItemTemplateProperty);
        set => SetValue(LayoutItemTemplateProperty, value);
    }

    /// <summary>Style of the LayoutItem made for each content (Title, ContentId, CloseCommand).</summary>
    public Style? LayoutItemContainerStyle
    {
        get => (Style?)GetValue(LayoutItemContainerStyleProperty);
        set => SetValue(LayoutItemContainerStyleProperty, value);
    }

    public StyleSelector? LayoutItemContainerStyleSelector
    {
        get => (StyleSelector?)GetValue(LayoutItemContainerStyleSelectorProperty);
        set => SetValue(LayoutItemContainerStyleSelectorProperty, value);
    }

    protected override int VisualChildrenCount => 1;

    protected override Visual GetVisualChild(int index) => _host;

    protected override IEnumerator LogicalChildren => new[] { _host }.GetEnumerator();

    protected override Size MeasureOverride(Size constraint)
    {
        _host.Measure(constraint);
        return _host.DesiredSize;
    }

    protected override Size ArrangeOverride(Size arrangeBounds)
    {
        _host.Arrange(new Rect(arrangeBounds));
        return arrangeBounds;
    }

    private void OnLayoutChanged(LayoutRoot? oldLayout, LayoutRoot? newLayout)
    {
        if (oldLayout is not null)
        {
            oldLayout.Updated -= OnLayoutUpdated;
            oldLayout.Manager = null;
        }
        if (newLayout is not null)
        {
            newLayout.Manager = this;
            newLayout.Updated += OnLayoutUpdated;
        }
        foreach (var item in _items.Values)
            item.Detach();
        _items.Clear();

        // Sources and layout agree again: contents no longer in a source leave, new ones are placed.
        SyncWithSource(DocumentsSource, isDocument: true);
        SyncWithSource(AnchorablesSource, isDocument: false);
        RebuildAll();
    }

    private void OnLayoutUpdated(object? sender, EventArgs e) => RebuildAll();

    #region Sources

    private void OnSourceChanged(IEnumerable? oldSource, IEnumerable? newSource)
    {
        if (oldSource is INotifyCollectionChanged oldNotify)
            oldNotify.CollectionChanged -= OnSourceCollectionChanged;
        if (oldSource is not null)
            foreach (var item in oldSource.Cast<object>().ToList())
                RemoveContent(item);
        if (newSource is INotifyCollectionChanged newNotify)
            newNotify.CollectionChanged += OnSourceCollectionChanged;
        SyncWithSource(DocumentsSource, isDocument: true);
        SyncWithSource(AnchorablesSource, isDocument: false);
    }

    private void OnSourceCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        var isDocument = ReferenceEquals(sender, DocumentsSource);
        if (e.Action == NotifyCollectionChangedAction.Reset)
        {
            SyncWithSource(sender as IEnumerable, isDocument);
            return;
        }
        if (e.OldItems is not null && e.Action != NotifyCollectionChangedAction.Move)
            foreach (var item in e.OldItems)
                RemoveContent(item);
        if (e.NewItems is not null && e.Action != NotifyCollectionChangedAction.Move)
            AddContents(e.NewItems.Cast<object>().ToList(), isDocument);
    }

    private void SyncWithSource(IEnumerable? source, bool isDocument)
    {
        var layout = Layout;
        if (layout is null)
            return;
        var items = source?.Cast<object>().ToList() ?? [];
        var placed = layout.Descendents().OfType<LayoutContent>()
            .Where(c => isDocument ? c is LayoutDocument : c is LayoutAnchorable)
            .ToList();
        if (source is not null)
            foreach (var content in placed.Where(c => c.Content is null || !items.Contains(c.Content)))
                RemoveContent(content);
        AddContents(items.Where(item => placed.All(c => !Equals(c.Content, item))).ToList(), isDocument);
    }

    private void AddContents(IList<object> items, bool isDocument)
    {
        var layout = Layout;
        if (layout is null || items.Count == 0)
            return;

        if (isDocument)
        {
            var documents = items.Select(item => new LayoutDocument { Content = item }).ToList();
            var destination = FindDefaultPane<LayoutDocumentPane>(layout);
            if (documents.Count > 1 && LayoutUpdateStrategy?.BeforeInsertDocuments(layout, documents, destination!) == true)
            {
                foreach (var document in documents)
                    LayoutUpdateStrategy.AfterInsertDocument(layout, document);
                return;
            }
            foreach (var document in documents)
            {
                destination = FindDefaultPane<LayoutDocumentPane>(layout);
                if (LayoutUpdateStrategy?.BeforeInsertDocument(layout, document, destination!) != true)
                    (destination ?? CreateDocumentPane(layout)).Children.Add(document);
                LayoutUpdateStrategy?.AfterInsertDocument(layout, document);
            }
        }
        else
        {
            foreach (var item in items)
            {
                var anchorable = new LayoutAnchorable { Content = item };
                var destination = FindDefaultPane<LayoutAnchorablePane>(layout);
                if (LayoutUpdateStrategy?.BeforeInsertAnchorable(layout, anchorable, destination!) != true)
                {
                    if (destination is null)
                    {
                        destination = new LayoutAnchorablePane { DockWidth = new GridLength(256) };
                        layout.RootPanel.Children.Add(destination);
                    }
                    destination.Children.Add(anchorable);
                }
                LayoutUpdateStrategy?.AfterInsertAnchorable(layout, anchorable);
            }
        }
    }

    private static T? FindDefaultPane<T>(LayoutRoot layout) where T : class, ILayoutElement =>
        layout.Descendents().OfType<T>().FirstOrDefault();

    private static LayoutDocumentPane CreateDocumentPane(LayoutRoot layout)
    {
        var pane = new LayoutDocumentPane();
        if (layout.Descendents().OfType<LayoutDocumentPaneGroup>().FirstOrDefault() is { } group)
            group.Children.Add(pane);
        else
            layout.RootPanel.Children.Add(pane);
        return pane;
    }

    private void RemoveContent(object item)
    {
        var layout = Layout;
        if (layout is null)
            return;
        var content = item as LayoutContent
            ?? layout.Descendents().OfType<LayoutContent>().FirstOrDefault(c => Equals(c.Content, item));
        if (content?.Parent is not { } pane)
            return;
        pane.RemoveChild(content);
        if (_items.Remove(content, out var layoutItem))
            layoutItem.Detach();
        if (ActiveContent is not null && Equals(ActiveContent, content.Content))
            ActiveContent = null;

        // A pane left empty goes, unless it is the layout's last document pane. Pane groups stay:
        // the layout update strategy keeps placing documents into them.
        var isLastDocumentPane = pane is LayoutDocumentPane && layout.Descendents().OfType<LayoutDocumentPane>().Count() == 1;
        if (pane.ChildrenCount == 0 && !isLastDocumentPane && pane.Parent is { } parent)
        {
            parent.RemoveChild(pane);
            if (parent is LayoutAnchorablePaneGroup { ChildrenCount: 0, Parent: { } groupParent } group)
                groupParent.RemoveChild(group);
        }
    }

    #endregion

    #region Activation

    internal void Activate(LayoutContent content)
    {
        ActiveContent = content.Content;
        RebuildAll();
    }

    private void OnActiveContentChanged(object? content)
    {
        if (content is null || Layout is null)
            return;
        var layoutContent = Layout.Descendents().OfType<LayoutContent>().FirstOrDefault(c => Equals(c.Content, content));
        if (layoutContent is null)
            return;
        switch (layoutContent.Parent)
        {
            case LayoutDocumentPane documentPane:
                documentPane.SelectedContentIndex = documentPane.Children.IndexOf(layoutContent);
                break;
            case LayoutAnchorablePane anchorablePane when layoutContent is LayoutAnchorable anchorable:
                anchorablePane.SelectedContentIndex = anchorablePane.Children.IndexOf(anchorable);
                break;
        }
        if (_items.TryGetValue(layoutContent, out var item) && item.Tab is { } tab)
            tab.IsSelected = true;
    }

    #endregion

    #region Visual tree

    private void RebuildAll()
    {
        if (_rebuildPending)
            return;
        _rebuildPending = true;
        // Changes come in bursts (a strategy moves several elements), so the tree is shown once after them.
        Dispatcher.BeginInvoke(DispatcherPriority.Loaded, () =>
        {
            _rebuildPending = false;
            Rebuild();
        });
    }

    private void Rebuild()
    {
        foreach (var item in _items.Values)
            item.Detach();
        var layout = Layout;
        _host.Content = layout is null ? null : Build(layout.RootPanel, layout);
        foreach (var stale in _items.Keys.Where(c => c.Root != layout).ToList())
            _items.Remove(stale);
    }

    private static bool IsShown(ILayoutElement element, LayoutRoot layout) => element switch
    {
        LayoutContent => true,
        LayoutDocumentPane pane => pane.ChildrenCount > 0 || layout.Descendents().OfType<LayoutDocumentPane>().Count() == 1,
        ILayoutContainer container => container.Children.Any(c => IsShown(c, layout)),
        _ => false,
    };

    private UIElement? Build(ILayoutElement element, LayoutRoot layout) => element switch
    {
        LayoutDocumentPane pane => BuildPane(pane, pane.Children, isDocument: true),
        LayoutAnchorablePane pane => BuildPane(pane, pane.Children, isDocument: false),
        ILayoutOrientableGroup group => BuildGroup(group, layout),
        _ => null,
    };

    private UIElement BuildGroup(ILayoutOrientableGroup group, LayoutRoot layout)
    {
        var grid = new Grid();
        var horizontal = group.Orientation == Orientation.Horizontal;
        var children = group.Children.OfType<ILayoutPanelElement>().Where(c => IsShown(c, layout)).ToList();
        for (var i = 0; i < children.Count; i++)
        {
            if (i > 0)
            {
                var splitter = new GridSplitter
                {
                    ResizeBehavior = GridResizeBehavior.PreviousAndNext,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch,
                };
                AddCell(grid, splitter, horizontal, new GridLength(4));
                splitter.DragCompleted += (_, _) => SaveSizes(grid, children, horizontal);
            }
            var size = horizontal ? children[i].DockWidth : children[i].DockHeight;
            AddCell(grid, Build(children[i], layout) ?? new Grid(), horizontal, size.IsAuto ? new GridLength(1, GridUnitType.Star) : size);
        }
        return grid;
    }

    private static void AddCell(Grid grid, UIElement element, bool horizontal, GridLength size)
    {
        if (horizontal)
        {
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = size });
            Grid.SetColumn(element, grid.ColumnDefinitions.Count - 1);
        }
        else
        {
            grid.RowDefinitions.Add(new RowDefinition { Height = size });
            Grid.SetRow(element, grid.RowDefinitions.Count - 1);
        }
        grid.Children.Add(element);
    }

    /// <summary>
    /// After a splitter moves, each child keeps its shown size: star children as stars of their
    /// pixel size, fixed children in pixels.
    /// </summary>
    private static void SaveSizes(Grid grid, List<ILayoutPanelElement> children, bool horizontal)
    {
        for (var i = 0; i < children.Count; i++)
        {
            var index = i * 2;
            if (horizontal)
            {
                var column = grid.ColumnDefinitions[index];
                children[i].DockWidth = new GridLength(column.ActualWidth, column.Width.IsStar ? GridUnitType.Star : GridUnitType.Pixel);
            }
            else
            {
                var row = grid.RowDefinitions[index];
                children[i].DockHeight = new GridLength(row.ActualHeight, row.Height.IsStar ? GridUnitType.Star : GridUnitType.Pixel);
            }
        }
    }

    private UIElement BuildPane<T>(LayoutContentPane<T> pane, IList<T> contents, bool isDocument) where T : LayoutContent
    {
        var tabs = new TabControl { TabStripPlacement = isDocument ? Dock.Top : Dock.Bottom, Padding = new Thickness(0) };
        foreach (var content in contents)
        {
            if (!_items.TryGetValue(content, out var item))
            {
                item = new LayoutItem(content);
                _items[content] = item;
            }
            item.Style = LayoutItemContainerStyleSelector?.SelectStyle(content.Content!, item) ?? LayoutItemContainerStyle;
            item.Presenter.ContentTemplate = LayoutItemTemplate;
            tabs.Items.Add(item.CreateTab());
        }
        if (pane.SelectedContentIndex >= 0 && pane.SelectedContentIndex < tabs.Items.Count)
            tabs.SelectedIndex = pane.SelectedContentIndex;

        tabs.SelectionChanged += (_, e) =>
        {
            if (e.OriginalSource != tabs || tabs.SelectedIndex < 0)
                return;
            pane.SelectedContentIndex = tabs.SelectedIndex;
            ActiveContent = contents[tabs.SelectedIndex].Content;
        };
        tabs.PreviewGotKeyboardFocus += (_, _) =>
        {
            if (tabs.SelectedIndex >= 0 && tabs.SelectedIndex < contents.Count)
                ActiveContent = contents[tabs.SelectedIndex].Content;
        };
        return tabs;
    }

    #endregion
}
