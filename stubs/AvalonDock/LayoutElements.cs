// Stand-in for AvalonDock's layout model (Dirkster.AvalonDock, not served): a tree of panels, pane
// groups, panes and the documents and anchorables they hold. The root reports every element added
// to or removed from the tree and every change that alters how the tree is shown.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace AvalonDock.Layout;

public interface ILayoutElement
{
    ILayoutContainer? Parent { get; }

    LayoutRoot? Root { get; }
}

public interface ILayoutContainer : ILayoutElement
{
    IEnumerable<ILayoutElement> Children { get; }

    int ChildrenCount { get; }

    void RemoveChild(ILayoutElement element);

    void ReplaceChild(ILayoutElement oldElement, ILayoutElement newElement);
}

/// <summary>An element a panel can hold, sized along the panel's orientation.</summary>
public interface ILayoutPanelElement : ILayoutElement
{
    GridLength DockWidth { get; set; }

    GridLength DockHeight { get; set; }
}

public interface ILayoutDocumentPane : ILayoutPanelElement
{
}

public interface ILayoutAnchorablePane : ILayoutPanelElement
{
}

public interface ILayoutOrientableGroup : ILayoutContainer
{
    Orientation Orientation { get; set; }
}

public abstract class LayoutElement : ILayoutElement
{
    public ILayoutContainer? Parent { get; internal set; }

    public LayoutRoot? Root
    {
        get
        {
            ILayoutElement? element = this;
            while (element is not null and not LayoutRoot)
                element = element.Parent;
            return element as LayoutRoot;
        }
    }

    /// <summary>Tells the root that the tree is to be shown again.</summary>
    protected void NotifyLayoutChanged() => Root?.RaiseUpdated();
}

public abstract class LayoutPositionableGroup<T> : LayoutGroup<T>, ILayoutPanelElement where T : class, ILayoutElement
{
    private GridLength _dockWidth = new(1, GridUnitType.Star);
    private GridLength _dockHeight = new(1, GridUnitType.Star);

    public GridLength DockWidth
    {
        get => _dockWidth;
        set { _dockWidth = value; NotifyLayoutChanged(); }
    }

    public GridLength DockHeight
    {
        get => _dockHeight;
        set { _dockHeight = value; NotifyLayoutChanged(); }
    }
}

public abstract class LayoutGroup<T> : LayoutElement, ILayoutContainer where T : class, ILayoutElement
{
    protected LayoutGroup()
    {
        Children.CollectionChanged += OnChildrenChanged;
    }

    public ObservableCollection<T> Children { get; } = new();

    IEnumerable<ILayoutElement> ILayoutContainer.Children => Children;

    public int ChildrenCount => Children.Count;

    public void InsertChildAt(int index, T element) => Children.Insert(index, element);

    public void RemoveChild(ILayoutElement element)
    {
        if (element is T child)
            Children.Remove(child);
    }

    public void RemoveChildAt(int index) => Children.RemoveAt(index);

    public void ReplaceChild(ILayoutElement oldElement, ILayoutElement newElement)
    {
        if (oldElement is not T oldChild || newElement is not T newChild)
            throw new ArgumentException($"{GetType().Name} holds only {typeof(T).Name} elements.");
        var index = Children.IndexOf(oldChild);
        if (index < 0)
            return;
        Children[index] = newChild;
    }

    private void OnChildrenChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        var root = Root;
        if (e.OldItems is not null)
        {
            foreach (T child in e.OldItems)
            {
                if (child is LayoutElement element && element.Parent == this)
                {
                    element.Parent = null;
                    root?.RaiseElementRemoved(element);
                }
            }
        }
        if (e.NewItems is not null)
        {
            foreach (T child in e.NewItems)
            {
                if (child is not LayoutElement element)
                    continue;
                // An element moves: it leaves its old container before it joins this one.
                if (element.Parent is { } oldParent && oldParent != this)
                    oldParent.RemoveChild(element);
                element.Parent = this;
                root?.RaiseElementAdded(element);
            }
        }
        root?.RaiseUpdated();
    }
}

public class LayoutPanel : LayoutPositionableGroup<ILayoutPanelElement>, ILayoutOrientableGroup
{
    private Orientation _orientation;

    public LayoutPanel()
    {
    }

    public LayoutPanel(ILayoutPanelElement firstChild)
    {
        Children.Add(firstChild);
    }

    public Orientation Orientation
    {
        get => _orientation;
        set { _orientation = value; NotifyLayoutChanged(); }
    }
}

public class LayoutDocumentPaneGroup : LayoutPositionableGroup<ILayoutDocumentPane>, ILayoutDocumentPane, ILayoutOrientableGroup
{
    private Orientation _orientation;

    public Orientation Orientation
    {
        get => _orientation;
        set { _orientation = value; NotifyLayoutChanged(); }
    }
}

public class LayoutAnchorablePaneGroup : LayoutPositionableGroup<ILayoutAnchorablePane>, ILayoutAnchorablePane, ILayoutOrientableGroup
{
    private Orientation _orientation;

    public Orientation Orientation
    {
        get => _orientation;
        set { _orientation = value; NotifyLayoutChanged(); }
    }
}

/// <summary>A pane shows its contents as tabs, one of them selected.</summary>
public abstract class LayoutContentPane<T> : LayoutPositionableGroup<T> where T : LayoutContent
{
    private int _selectedContentIndex = -1;

    protected LayoutContentPane()
    {
        Children.CollectionChanged += (_, _) =>
        {
            if (_selectedContentIndex >= Children.Count || (_selectedContentIndex < 0 && Children.Count > 0))
                _selectedContentIndex = Children.Count - 1;
        };
    }

    public int SelectedContentIndex
    {
        get => _selectedContentIndex;
        // This stub stores any value unchecked; AvalonDock turns an index outside the children
        // into -1.
        set => _selectedContentIndex = value;
    }

    public LayoutContent? SelectedContent =>
        _selectedContentIndex >= 0 && _selectedContentIndex < Children.Count ? Children[_selectedContentIndex] : null;
}

public class LayoutDocumentPane : LayoutContentPane<LayoutContent>, ILayoutDocumentPane
{
    public LayoutDocumentPane()
    {
    }

    public LayoutDocumentPane(LayoutContent firstChild)
    {
        Children.Add(firstChild);
    }
}

public class LayoutAnchorablePane : LayoutContentPane<LayoutAnchorable>, ILayoutAnchorablePane
{
}

/// <summary>One document or tool: the content object it shows and the id it is saved under.</summary>
public abstract class LayoutContent : LayoutElement
{
    public object? Content { get; set; }

    public string? ContentId { get; set; }

    public string? Title { get; set; }

    /// <summary>Setting it selects the content in its pane and makes it the manager's active content.</summary>
    public bool IsActive
    {
        get => Root?.Manager is { } manager && manager.ActiveContent is { } active && Equals(active, Content);
        set
        {
            // Setting false does nothing in this stub; in AvalonDock it clears the content's
            // active flag.
            if (!value)
                return;
            if (Parent is LayoutDocumentPane documentPane)
                documentPane.SelectedContentIndex = documentPane.Children.IndexOf(this);
            else if (Parent is LayoutAnchorablePane anchorablePane && this is LayoutAnchorable anchorable)
                anchorablePane.SelectedContentIndex = anchorablePane.Children.IndexOf(anchorable);
            Root?.Manager?.Activate(this);
        }
    }
}

public class LayoutDocument : LayoutContent
{
}

public class LayoutAnchorable : LayoutContent
{
    public double AutoHideWidth { get; set; }

    public double AutoHideHeight { get; set; }

    public bool CanShowOnHover { get; set; } = true;
}

/// <summary>A floating window of the layout. This stand-in docks everything, so none is ever made.</summary>
public abstract class LayoutFloatingWindow : LayoutElement
{
}

public class LayoutElementEventArgs : EventArgs
{
    public LayoutElementEventArgs(LayoutElement element)
    {
        Element = element;
    }

    public LayoutElement Element { get; }
}

public class LayoutRoot : LayoutElement, ILayoutContainer
{
    private LayoutPanel _rootPanel = null!;

    public LayoutRoot()
    {
        RootPanel = new LayoutPanel();
    }

    public event EventHandler<LayoutElementEventArgs>? ElementAdded;

    public event EventHandler<LayoutElementEventArgs>? ElementRemoved;

    /// <summary>Raised after any change to the tree or to how an element is sized or oriented.</summary>
    public event EventHandler? Updated;

    public DockingManager? Manager { get; internal set; }

    public LayoutPanel RootPanel
    {
        get => _rootPanel;
        set
        {
            if (_rootPanel is not null)
            {
                _rootPanel.Parent = null;
                RaiseElementRemoved(_rootPanel);
            }
            _rootPanel = value;
            _rootPanel.Parent = this;
            RaiseElementAdded(_rootPanel);
            RaiseUpdated();
        }
    }

    public IEnumerable<ILayoutElement> Children
    {
        get { yield return RootPanel; }
    }

    /// <summary>
    /// This stub's root holds only the root panel; AvalonDock's root also holds the four side
    /// panels, the floating windows and the hidden anchorables.
    /// </summary>
    public int ChildrenCount => 1;

    public void RemoveChild(ILayoutElement element)
    {
        if (element == RootPanel)
            RootPanel = new LayoutPanel();
    }

    public void ReplaceChild(ILayoutElement oldElement, ILayoutElement newElement)
    {
        if (oldElement != RootPanel)
            return;
        if (newElement is not LayoutPanel panel)
            throw new ArgumentException("The root holds a LayoutPanel only.");
        RootPanel = panel;
    }

    internal void RaiseElementAdded(LayoutElement element) => ElementAdded?.Invoke(this, new LayoutElementEventArgs(element));

    internal void RaiseElementRemoved(LayoutElement element) => ElementRemoved?.Invoke(this, new LayoutElementEventArgs(element));

    internal void RaiseUpdated() => Updated?.Invoke(this, EventArgs.Empty);
}

public static class LayoutElementExtensions
{
    /// <summary>Every element below the given one, parents before their children.</summary>
    public static IEnumerable<ILayoutElement> Descendents(this ILayoutElement element)
    {
        if (element is not ILayoutContainer container)
            yield break;
        foreach (var child in container.Children.ToList())
        {
            yield return child;
            foreach (var descendent in child.Descendents())
                yield return descendent;
        }
    }

    public static T? FindParent<T>(this ILayoutElement element) where T : class
    {
        var parent = element.Parent;
        while (parent is not null and not T)
            parent = parent.Parent;
        return parent as T;
    }
}
