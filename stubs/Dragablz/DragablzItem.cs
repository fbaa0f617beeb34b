// Stand-in for Dragablz's DragablzItem and DragablzItemsControl (package not served): the tab
// header container, with its place in the logical order of the tabs.
using System.Windows;
using System.Windows.Controls;

namespace Dragablz;

public class DragablzItem : TabItem
{
    public static readonly DependencyProperty LogicalIndexProperty =
        DependencyProperty.Register(nameof(LogicalIndex), typeof(int), typeof(DragablzItem), new PropertyMetadata(0));

    public int LogicalIndex
    {
        get => (int)GetValue(LogicalIndexProperty);
        set => SetValue(LogicalIndexProperty, value);
    }

    /// <summary>Where a dragged header was dropped, relative to its panel, while the drop is organised.</summary>
    internal Point? DropLocation { get; set; }
}

public class DragablzItemsControl : ItemsControl
{
}
