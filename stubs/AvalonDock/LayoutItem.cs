// Stand-in for AvalonDock's LayoutItem (Dirkster.AvalonDock, not served): the styled object behind
// each document's or tool's tab (title, content id, close command) and the presenter of its content.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using AvalonDock.Layout;

namespace AvalonDock.Controls;

/// <summary>
/// Made for each document and tool and styled by the manager's LayoutItemContainerStyle(Selector).
/// Its DataContext is the item itself, so a style binds the content object as Model (for example
/// {Binding Model.Title}); Title and ContentId are passed on to the layout.
/// </summary>
public class LayoutItem : FrameworkElement
{
    public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register(nameof(Title), typeof(string), typeof(LayoutItem),
            new PropertyMetadata(null, (d, e) => ((LayoutItem)d).LayoutElement.Title = (string?)e.NewValue));

    public static readonly DependencyProperty ContentIdProperty =
        DependencyProperty.Register(nameof(ContentId), typeof(string), typeof(LayoutItem),
            new PropertyMetadata(null, (d, e) => ((LayoutItem)d).LayoutElement.ContentId = (string?)e.NewValue));

    public static readonly DependencyProperty CloseCommandProperty =
        DependencyProperty.Register(nameof(CloseCommand), typeof(ICommand), typeof(LayoutItem), new PropertyMetadata(null));

    internal LayoutItem(LayoutContent layoutElement)
    {
        LayoutElement = layoutElement;
        DataContext = this;
        Presenter = new ContentPresenter { Content = layoutElement.Content };
    }

    public LayoutContent LayoutElement { get; }

    public object? Model => LayoutElement.Content;

    public string? Title
    {
        get => (string?)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public string? ContentId
    {
        get => (string?)GetValue(ContentIdProperty);
        set => SetValue(ContentIdProperty, value);
    }

    public ICommand? CloseCommand
    {
        get => (ICommand?)GetValue(CloseCommandProperty);
        set => SetValue(CloseCommandProperty, value);
    }

    /// <summary>One presenter per content, so its view is kept when the layout is shown again.</summary>
    internal ContentPresenter Presenter { get; }

    internal TabItem? Tab { get; private set; }

    internal TabItem CreateTab()
    {
        var title = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        title.SetBinding(TextBlock.TextProperty, new Binding(nameof(Title)) { Source = this, TargetNullValue = LayoutElement.Title ?? LayoutElement.Content?.ToString() });
        var close = new Button { Content = "✕", Margin = new Thickness(6, 0, 0, 0), Padding = new Thickness(2, 0, 2, 0), BorderThickness = new Thickness(0), Background = null };
        close.SetBinding(Button.CommandProperty, new Binding(nameof(CloseCommand)) { Source = this });
        close.SetBinding(VisibilityProperty, new Binding(nameof(CloseCommand))
        {
            Source = this,
            Converter = new NullToCollapsedConverter(),
        });
        var header = new StackPanel { Orientation = Orientation.Horizontal };
        header.Children.Add(title);
        header.Children.Add(close);
        Tab = new TabItem { Header = header, Content = Presenter };
        return Tab;
    }

    internal void Detach()
    {
        if (Tab is not null)
            Tab.Content = null;
        Tab = null;
    }

    private sealed class NullToCollapsedConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture) =>
            value is null ? Visibility.Collapsed : Visibility.Visible;

        public object ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
