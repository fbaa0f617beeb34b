/*
 * Finds, and creates when missing, the AvalonDock layout elements that hold documents and
 * anchorable tool panes, and sizes document columns by how many order books are visible in them.
 * TryFindMainPaneGroup is the entry point for the others. TryFindMainLayoutPanel takes the
 * LayoutPanel that encloses that group. FindOrCreateLAnchorablePane builds on both to return a
 * pane on that panel, or on a wrapping panel of the requested orientation. AlignOrderBooksByWidth
 * also starts from TryFindMainPaneGroup, then gives each column a star width equal to its count of
 * selected order-book tabs. Several of these lookups change the very tree they search.
 */
using AvalonDock;
using AvalonDock.Layout;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using JalbeDex.ApplicationCore.Primitives.Enums.Application;
using JalbeDex.Presentation.ViewModels.Main;

namespace JalbeDex.Presentation.Resources.AvalonDock;

public static class AvalonDockLayoutUtils
{
    /// <summary>
    /// Returns the first LayoutDocumentPaneGroup anywhere in the tree. If there is none but a
    /// LayoutDocumentPane exists, a new group takes the pane's slot and the pane becomes its child,
    /// so the layout is changed as a side effect. Returns false only when the layout has no
    /// document pane at all.
    /// </summary>
    public static bool TryFindMainPaneGroup(LayoutRoot layout, out LayoutDocumentPaneGroup result)
    {
        result = layout.Descendents().OfType<LayoutDocumentPaneGroup>().FirstOrDefault();
        if (result != null) return true;

        var docPane = layout.Descendents().OfType<LayoutDocumentPane>().FirstOrDefault();

        if (docPane is null) return false;

        result = new LayoutDocumentPaneGroup();
        docPane.Parent.ReplaceChild(docPane, result);
        result.InsertChildAt(0, docPane);
        return true;
    }

    /// <summary>
    /// A non-null mainPaneGroup is used as given; otherwise it is looked up, and possibly created,
    /// through TryFindMainPaneGroup. The result is the nearest LayoutPanel ancestor of the group,
    /// and the method returns false when there is none.
    /// </summary>
    public static bool TryFindMainLayoutPanel(LayoutRoot layout, LayoutDocumentPaneGroup mainPaneGroup, out LayoutPanel layoutPanel)
    {
        if (mainPaneGroup != null)
        {
            layoutPanel = mainPaneGroup.FindParent<LayoutPanel>();
            return layoutPanel != null;
        }

        if (TryFindMainPaneGroup(layout, out mainPaneGroup))
        {
            layoutPanel = mainPaneGroup.FindParent<LayoutPanel>();
            return layoutPanel != null;
        }

        layoutPanel = null;
        return false;
    }

    /// <summary>
    /// Returns null when no main layout panel is found. Otherwise it reuses the first
    /// LayoutAnchorablePane in the group from FindOrCreateLayoutAnchorablePaneGroup, or appends a
    /// new pane to that group.
    /// </summary>
    public static LayoutAnchorablePane FindOrCreateLAnchorablePane(LayoutRoot layout, LayoutDocumentPaneGroup mainPaneGroup, Orientation orientation)
    {
        if (TryFindMainLayoutPanel(layout, mainPaneGroup, out var mainLayoutPanel) && mainLayoutPanel != null)
        {
            var paneGroup = FindOrCreateLayoutAnchorablePaneGroup(layout, mainLayoutPanel, orientation);

            // The size is set on every call, including for a group that already existed:
            // horizontal gets a 512 px width, vertical a 256 px height.
            if (orientation is Orientation.Horizontal)
                paneGroup.DockWidth = new GridLength(512, GridUnitType.Pixel);
            else
                paneGroup.DockHeight = new GridLength(256, GridUnitType.Pixel);

            var pane =  paneGroup.Children.OfType<LayoutAnchorablePane>().FirstOrDefault();

            if (pane != null) return pane;

            pane = new LayoutAnchorablePane();
            paneGroup.InsertChildAt(paneGroup.ChildrenCount, pane);

            return pane;
        }

        return null;
    }

    /// <summary>
    /// Covers three cases. With no anchorable group in the main panel, one is appended and the
    /// panel takes the requested orientation. When a group exists and the orientation matches, that
    /// group is reused. On a mismatch, a panel with the requested orientation is found or created,
    /// and its first anchorable group is returned or appended.
    /// </summary>
    public static LayoutAnchorablePaneGroup FindOrCreateLayoutAnchorablePaneGroup(LayoutRoot layout, LayoutPanel mainLayoutPanel, Orientation orientation)
    {
        var anchorablePaneGroup = mainLayoutPanel.Children.OfType<LayoutAnchorablePaneGroup>().FirstOrDefault();

        if (anchorablePaneGroup == null)
        {
            anchorablePaneGroup = new LayoutAnchorablePaneGroup();
            mainLayoutPanel.InsertChildAt(mainLayoutPanel.ChildrenCount, anchorablePaneGroup);
            // Setting the orientation also re-lays out every child already in the main panel, not
            // just the new group.
            mainLayoutPanel.Orientation = orientation;

            return anchorablePaneGroup;
        }
        else
        {
            if (mainLayoutPanel.Orientation == orientation)
            {
                return anchorablePaneGroup;
            }
            else
            {
                // The search covers the whole layout, not only ancestors, so the group may land in
                // an unrelated panel that happens to share the orientation.
                var layoutPanel = layout.Descendents().OfType<LayoutPanel>().FirstOrDefault(m => m.Orientation == orientation);

                if (layoutPanel == null)
                {
                    layoutPanel = new LayoutPanel();
                    // The new panel takes the main panel's slot and holds it as child 0, so the
                    // anchorable group appended below sits after it.
                    mainLayoutPanel.Parent.ReplaceChild(mainLayoutPanel, layoutPanel);
                    layoutPanel.InsertChildAt(0, mainLayoutPanel);
                    layoutPanel.Orientation = orientation;
                }

                anchorablePaneGroup = layoutPanel.Children.OfType<LayoutAnchorablePaneGroup>().FirstOrDefault();

                if (anchorablePaneGroup != null)
                    return anchorablePaneGroup;

                anchorablePaneGroup = new LayoutAnchorablePaneGroup();
                layoutPanel.InsertChildAt(layoutPanel.ChildrenCount, anchorablePaneGroup);
                return anchorablePaneGroup;
            }
        }
    }

    /// <summary>
    /// Настраивает ширины колонок главной группы документов пропорционально количеству
    /// активных order book в каждой колонке (не меньше 1).
    /// </summary>
    public static void AlignOrderBooksByWidth(DockingManager? manager)
    {
        if (manager?.Layout == null)
            return;

        if (!TryFindMainPaneGroup(manager.Layout, out var mainPaneGroup) || mainPaneGroup == null)
            return;

        // Only side-by-side columns are sized; a vertically stacked main group is left unchanged.
        if (mainPaneGroup.Orientation != Orientation.Horizontal)
            return;

        // Example: columns with 2, 0 and 1 visible order books get 2*, 1* and 1*, which is 50%,
        // 25% and 25% of the width.
        foreach (var column in mainPaneGroup.Children.ToList())
        {
            var count = CountOrderBooksInColumn(column);

            if (count < 1) 
                count = 1;

            var width = new GridLength(count, GridUnitType.Star);

            // Only document panes and pane groups receive a width; other child types keep theirs.
            if ((column as LayoutDocumentPane) is LayoutDocumentPane documentPane)
            {
                documentPane.DockWidth = width;
            }
            else if ((column as LayoutDocumentPaneGroup) is LayoutDocumentPaneGroup group)
            {
                group.DockWidth = width;
            }
        }
    }

    /// <summary>
    /// For a vertically split column, only the top part is counted unless any lower part shows an
    /// order book, in which case the whole column counts as 1. Example: a top part with 3 visible
    /// order books and a lower pane showing 1 gives 1; with the lower pane showing none it gives 3.
    /// </summary>
    private static int CountOrderBooksInColumn(ILayoutElement column)
    {
        if (column is not ILayoutContainer container)
            return 0;

        var (topPart, hasRest) = GetColumnTopPartAndHasRest(column);
        var topCountBase = CountActiveOrderBooksIn(topPart);

        if (!hasRest)
            return topCountBase;

        var restPart = CountActiveOrderBooksInRest(column);

        if (restPart > 0)
            return 1;

        return topCountBase;
    }

    private static int CountActiveOrderBooksIn(ILayoutElement element)
    {
        if (element is not ILayoutContainer container)
            return 0;

        var count = 0;
        foreach (var descendant in container.Descendents().OfType<LayoutDocument>())
        {
            // Hidden tabs take no width, so an order book counts only when it is the selected tab
            // of its pane. A document whose parent is not a LayoutDocumentPane is counted
            // regardless.
            if (descendant.Content is InternalTabViewModel tabViewModel && tabViewModel.TabContentType == InternalTabContentType.OrderBook)
            {
                if (descendant.Parent is not LayoutDocumentPane pane || pane.SelectedContent == descendant)
                {
                    count++;
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Для колонки с вертикальным делением: «остаток» — все панели кроме первой (верхней).
    /// Возвращает количество активных (видимых) order book в остатке.
    /// </summary>
    private static int CountActiveOrderBooksInRest(ILayoutElement column)
    {
        // Returns 0 unless the column is a vertical LayoutDocumentPaneGroup with at least two
        // children; otherwise it sums every child from index 1.
        if (column is not LayoutDocumentPaneGroup vGroup
            || vGroup.Orientation != Orientation.Vertical
            || vGroup.Children.Count <= 1)
            return 0;

        var count = 0;
        for (var i = 1; i < vGroup.Children.Count; i++)
            count += CountActiveOrderBooksIn(vGroup.Children[i]);
        return count;
    }

    /// <summary>
    /// Для колонки с вертикальным делением возвращает верхнюю часть и факт наличия остальных панелей.
    /// Для колонки без деления — саму колонку и false.
    /// </summary>
    private static (ILayoutElement TopPart, bool HasRest) GetColumnTopPartAndHasRest(ILayoutElement column)
    {
        // A vertical group with no children falls through and is returned itself with false.
        if (column is LayoutDocumentPaneGroup vGroup
            && vGroup.Orientation == Orientation.Vertical
            && vGroup.Children.Count > 0)
        {
            var restCount = vGroup.Children.Count - 1;
            return (vGroup.Children[0], restCount > 0);
        }

        return (column, false);
    }
}
