// Stand-in for Dragablz's item organisers (package not served): after a header is dropped,
// StackOrganiser gives every header its LogicalIndex from its place along one orientation.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Dragablz;

public interface IItemsOrganiser
{
    void OrganiseOnDragCompleted(DragablzItemsControl requestor, Size measureBounds, IEnumerable<DragablzItem> siblingItems, DragablzItem dragItem);
}

public class StackOrganiser : IItemsOrganiser
{
    private readonly Orientation _orientation;

    public StackOrganiser(Orientation orientation)
    {
        _orientation = orientation;
    }

    public virtual void OrganiseOnDragCompleted(DragablzItemsControl requestor, Size measureBounds, IEnumerable<DragablzItem> siblingItems, DragablzItem dragItem)
    {
        var ordered = siblingItems
            .Select(item => (Item: item, Position: GetCentre(item, dragItem)))
            .Append((Item: dragItem, Position: dragItem.DropLocation ?? GetCentre(dragItem, dragItem)))
            .OrderBy(x => _orientation == Orientation.Horizontal ? x.Position.X : x.Position.Y)
            .Select(x => x.Item)
            .ToList();

        for (var i = 0; i < ordered.Count; i++)
            ordered[i].LogicalIndex = i;
    }

    // Positions are taken in the panel of the dragged header, which all the headers share.
    private static Point GetCentre(DragablzItem item, DragablzItem dragItem)
    {
        var centre = new Point(item.ActualWidth / 2, item.ActualHeight / 2);
        return VisualTreeHelper.GetParent(dragItem) is UIElement panel ? item.TranslatePoint(centre, panel) : centre;
    }
}
