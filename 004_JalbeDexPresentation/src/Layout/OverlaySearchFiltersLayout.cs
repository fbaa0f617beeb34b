/*
 * Arranges a filters element and a results panel inside a source grid, and pushes a layout grid
 * down below a search section. Apply checks its arguments and grows the source grid to at least
 * three columns and two rows. It then puts the filters in row 0 and the results in row 1 of column
 * 0, both left-aligned, and sets the layout grid's margins.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace JalbeDex.Presentation.Layout;

internal static class OverlaySearchFiltersLayout
{
    private const double EdgeMargin = 2d;

    public static void Apply(
        Grid layoutGrid,
        Grid sourceGrid,
        FrameworkElement filtersElement,
        StackPanel resultsPanel,
        FrameworkElement topSearchSection,
        double minimumTopOffset)
    {
        ArgumentNullException.ThrowIfNull(layoutGrid, nameof(layoutGrid));
        ArgumentNullException.ThrowIfNull(sourceGrid, nameof(sourceGrid));
        ArgumentNullException.ThrowIfNull(filtersElement, nameof(filtersElement));
        ArgumentNullException.ThrowIfNull(resultsPanel, nameof(resultsPanel));
        ArgumentNullException.ThrowIfNull(topSearchSection, nameof(topSearchSection));

        // Ensure the source grid contains 3 columns and 2 rows.
        EnsureGridStructure(sourceGrid);

        Grid.SetRow(filtersElement, 0);
        Grid.SetColumn(filtersElement, 0);
        filtersElement.HorizontalAlignment = HorizontalAlignment.Left;

        Grid.SetRow(resultsPanel, 1);
        Grid.SetColumn(resultsPanel, 0);
        resultsPanel.HorizontalAlignment = HorizontalAlignment.Left;

        // The top margin is the largest of zero, minimumTopOffset and the search section's
        // ActualHeight. Offset -5 with height 32 gives 32, and offset 40 with height 32 gives 40.
        var search = Math.Max(Math.Max(0d, minimumTopOffset), topSearchSection.ActualHeight);

        layoutGrid.Margin = new Thickness(
            left: EdgeMargin,
            top: search,
            right: EdgeMargin,
            bottom: EdgeMargin);
    }

    /// <summary>
    /// Only adds Auto-sized definitions and never removes any, so a grid that already has 4 columns
    /// keeps all of them.
    /// </summary>
    private static void EnsureGridStructure(Grid target)
    {
        while (target.ColumnDefinitions.Count < 3)
            target.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        while (target.RowDefinitions.Count < 2)
            target.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
    }
}
