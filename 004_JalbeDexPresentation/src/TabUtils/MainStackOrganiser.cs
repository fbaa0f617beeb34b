/*
 * A horizontal Dragablz stack organiser. After the base class finishes a drag, it copies the
 * visual tab order into the parent view model's WorkspaceTabs collection.
 */
using Dragablz;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using JalbeDex.Presentation.ViewModels.Base;

namespace JalbeDex.Presentation.TabUtils
{
    public class MainStackOrganiser : StackOrganiser
    {
        public MainStackOrganiser() : base(Orientation.Horizontal)
        {
        }

        public override void OrganiseOnDragCompleted(DragablzItemsControl requestor, Size measureBounds,
            IEnumerable<DragablzItem> siblingItems, DragablzItem dragItem)
        {
            base.OrganiseOnDragCompleted(requestor, measureBounds, siblingItems, dragItem);

            // The dragged item is added to its siblings and all are sorted by LogicalIndex; items
            // whose DataContext is not an ITabViewModel drop out.
            var orderedTabViewModels = siblingItems.Concat(new[] { dragItem })

                .OrderBy(item => item.LogicalIndex)

                .Select(item => item.DataContext as ITabViewModel)

                .OfType<ITabViewModel>()
                .ToList();

            if (orderedTabViewModels.Count == 0)
                return;
            

            // The parent comes from any tab other than the dragged one, falling back to the
            // dragged tab's own parent.
            var workspaceManagerViewModel =
                orderedTabViewModels.FirstOrDefault(t => t != dragItem.DataContext)?.Parent
                ?? (dragItem.DataContext as ITabViewModel)?.Parent;

            if (workspaceManagerViewModel is null)
                return;

            var collection = workspaceManagerViewModel.WorkspaceTabs;

            int insertIndex = 0;

            // Each tab moves into the next slot in visual order, and tabs missing from the
            // collection do not advance the slot. For example, [A,B,C] shown as C,A,B moves C from
            // 2 to 0, giving [C,A,B], and then A and B are already in place.
            foreach (var tab in orderedTabViewModels)
            {
                int oldIndex = collection.IndexOf(tab);
                if (oldIndex >= 0)
                {
                    if (oldIndex != insertIndex)
                        collection.Move(oldIndex, insertIndex);

                    insertIndex++;
                }
            }
        }
    }
}
