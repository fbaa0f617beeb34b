// Stand-in for Dragablz's inter-tab types (package not served): the client that makes a new
// window for a torn-off tab and says what happens to a window left without tabs.
using System.Windows;

namespace Dragablz;

public enum TabEmptiedResponse
{
    CloseWindowOrLayoutBranch,
    DoNothing,
}

public interface IInterTabClient
{
    INewTabHost<Window> GetNewHost(IInterTabClient interTabClient, object partition, TabablzControl source);

    TabEmptiedResponse TabEmptiedHandler(TabablzControl tabControl, Window window);
}

public interface INewTabHost<out T> where T : Window
{
    T Container { get; }

    TabablzControl TabablzControl { get; }
}

public class NewTabHost<T> : INewTabHost<T> where T : Window
{
    public NewTabHost(T container, TabablzControl tabablzControl)
    {
        Container = container;
        TabablzControl = tabablzControl;
    }

    public T Container { get; }

    public TabablzControl TabablzControl { get; }
}

/// <summary>
/// Tears a tab off into a plain window holding a TabablzControl like the source.
/// </summary>
public class DefaultInterTabClient : IInterTabClient
{
    public virtual INewTabHost<Window> GetNewHost(IInterTabClient interTabClient, object partition, TabablzControl source)
    {
        var tabControl = new TabablzControl
        {
            InterTabController = new InterTabController { InterTabClient = interTabClient, Partition = partition },
            ItemTemplate = source.ItemTemplate,
            ContentTemplate = source.ContentTemplate,
        };
        var window = new Window
        {
            Width = source.ActualWidth > 0 ? source.ActualWidth : 800,
            Height = source.ActualHeight > 0 ? source.ActualHeight : 600,
            Content = tabControl,
        };
        return new NewTabHost<Window>(window, tabControl);
    }

    public TabEmptiedResponse TabEmptiedHandler(TabablzControl tabControl, Window window) => TabEmptiedResponse.CloseWindowOrLayoutBranch;
}

/// <summary>
/// Set on a TabablzControl to let its tabs be torn off; the partition is handed to the client.
/// </summary>
public class InterTabController : FrameworkElement
{
    public static readonly DependencyProperty InterTabClientProperty =
        DependencyProperty.Register(nameof(InterTabClient), typeof(IInterTabClient), typeof(InterTabController), new PropertyMetadata(null));

    public static readonly DependencyProperty PartitionProperty =
        DependencyProperty.Register(nameof(Partition), typeof(object), typeof(InterTabController), new PropertyMetadata(null));

    public IInterTabClient? InterTabClient
    {
        get => (IInterTabClient?)GetValue(InterTabClientProperty);
        set => SetValue(InterTabClientProperty, value);
    }

    public object? Partition
    {
        get => GetValue(PartitionProperty);
        set => SetValue(PartitionProperty, value);
    }
}
