/*
 * Draws a watchlist grid onto a ScottPlot plot with SkiaSharp: row highlights, clipped cell text
 * with an exchange icon in the first column, coloured flags in a fixed strip on the left, and a
 * header row drawn last so it covers rows scrolled beneath it. Render first makes sure the shared
 * renderer pack holds pixel edges, row height and a scale that squeezes the scrollable columns to
 * leave room for that strip. It then maps each column's coordinates to pixels, which the header
 * drawing reuses. Rows sit at negative Y coordinates, with row n centred at y = -n. All flag
 * shapes are rebuilt into one reused SKPath.
 */
using System;
using System.Collections.Generic;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Enums.Watchlist;
using JalbeDex.Presentation.Controls.CommonWpfPlot;
using JalbeDex.Presentation.Controls.CommonWpfPlot.Utilities;
using JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetBase;
using JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetServices;
using JalbeDex.Presentation.Controls.Watchlist.WatchlistBase;
using JalbeDex.Presentation.Controls.Watchlist.WatchlistServices;
using JalbeDex.Presentation.Controls.Watchlist.Utilities;
using ScottPlot;
using SkiaSharp;
using JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetPlot;

namespace JalbeDex.Presentation.Controls.Watchlist.WatchlistPlot {
    public class WatchlistRenderer : IPlottable {
        private readonly SpreadsheetAdapter watchlistAdapter;

        private readonly SpreadsheetPalette watchlistStyle;

        private readonly WatchlistProcessor watchlistProcessor;

        private readonly SpreadsheetDraggablePlotHandler spreadsheetDraggablePlotHandler;

        private readonly WatchlistRowSelector watchlistRowSelector;

        private readonly SpreadsheetRendererPack rendererPack;

        private readonly ExchangeIconProvider iconProvider = ExchangeIconProvider.Instance;

        /// <summary>
        /// Scratch path that RenderGroupFlag resets and refills for every flag, so no path is
        /// allocated per row.
        /// </summary>
        private readonly SKPath groupFlagPath = new SKPath();

        /// <summary>
        /// Group flags gathered during the clipped cell pass and drawn after it, so column clipping
        /// cannot cut them off; cleared at the start of each row pass.
        /// </summary>
        private readonly List<(WatchlistGroupType Group, float CenterY)> groupMarkers = new();

        private bool isVisible = true;

        private IAxes axes = new Axes();

        private const float k_TickerHorizontalPadding = 6f;

        private const int k_IconPixelSize = 18;

        /// <summary>
        /// Horizontal offset from a column's left pixel at which cell text starts: the padding,
        /// plus the icon width when an icon was drawn.
        /// </summary>
        private float iconStartPixel;

        public bool IsVisible {
            get => isVisible;
            set => isVisible = value;
        }

        public IAxes Axes {
            get => axes;
            set => axes = value;
        }

        public IEnumerable<LegendItem> LegendItems => LegendItem.None;

        public AxisLimits GetAxisLimits() {
            return default;
        }

        public WatchlistRenderer(SpreadsheetAdapter adapter, WatchlistProcessor watchlistProcessor, SpreadsheetDraggablePlotHandler spreadsheetDraggablePlotHandler, WatchlistRowSelector watchlistRowSelector, SpreadsheetRendererPack rendererPack) {
            watchlistAdapter = adapter;
            watchlistStyle = adapter.Palette;
            this.watchlistProcessor = watchlistProcessor;
            this.spreadsheetDraggablePlotHandler = spreadsheetDraggablePlotHandler;
            this.watchlistRowSelector = watchlistRowSelector;
            this.rendererPack = rendererPack;
        }

        public void Render(RenderPack rp) {
            // Nothing is drawn until both axes have been assigned.
            if (Axes.YAxis == null || Axes.XAxis == null) {
                return;
            }

            _ = rp.DataRect;

            DisplayedSpreadsheetColumn[] visibleColumns = watchlistProcessor.GetDisplayedColumnsOnUi();
            if (visibleColumns.Length == 0) {
                return;
            }

            DisplayedWatchlistRow[] rows = watchlistProcessor.GetDisplayedRowsOnUi();
            // Max is the top of the view and Min the bottom; because rows grow downward, both are
            // usually zero or negative.
            var rowRange = (Min: Axes.YAxis.Min, Max: Axes.YAxis.Max);

            // Edge pixels and scale are measured only while the pack is invalid; otherwise the
            // stored values are reused.
            if (!rendererPack.IsValid) {
                float leftEdge = Axes.GetPixelX(0) - 1f;
                float rightEdge = Axes.GetPixelX(PlotUtilities.EdgeValue);
                float topEdge = Axes.GetPixelY(rowRange.Max);
                float bottomEdge = Axes.GetPixelY(rowRange.Min);
                // Pixel height of one RowSize step on the Y axis, measured from the bottom of the
                // view.
                float rowHeight = Math.Abs(Axes.GetPixelY(rowRange.Min + PlotUtilities.RowSize) - Axes.GetPixelY(rowRange.Min));
                float width = rightEdge - leftEdge;
                // Fixed strip width is 24 pixels divided by the font multiplier, e.g. 12 at a
                // multiplier of 2; a zero or negative multiplier keeps 24 and avoids dividing by
                // zero.
                float fixedColumnWidth = watchlistAdapter.FontSizeMult > 0
                    ? k_TickerHorizontalPadding * 4 / watchlistAdapter.FontSizeMult
                    : k_TickerHorizontalPadding * 4;
                // Share of the width left for scrollable columns, e.g. width 400 with a 24 pixel
                // strip gives 0.94; it is clamped to 0 when the strip is wider, and is 1 when the
                // width is not positive.
                float scrollableWidthScale = width > 0
                    ? Math.Max(0, (width - fixedColumnWidth) / width)
                    : 1;
                rendererPack.Validate(leftEdge, rightEdge, topEdge, bottomEdge, rowHeight, fixedColumnWidth, scrollableWidthScale);
            }

            foreach (DisplayedSpreadsheetColumn column in visibleColumns) {
                // Axis pixel, measured from the left edge, is scaled and shifted right by the
                // fixed offset: left 10, offset 24, scale 0.94, axis pixel 110 gives 10 + 24 + 94
                // = 128.
                column.XLeftPixel = rendererPack.LeftEdgePixel + rendererPack.LeftFixedOffsetPixel + (Axes.GetPixelX(column.XLeftCoordinate) - rendererPack.LeftEdgePixel) * rendererPack.OffsetPixelScale;
                column.XRightPixel = rendererPack.LeftEdgePixel + rendererPack.LeftFixedOffsetPixel + (Axes.GetPixelX(column.XRightCoordinate) - rendererPack.LeftEdgePixel) * rendererPack.OffsetPixelScale;
            }

            // With no rows only the header is drawn, so the column titles stay visible.
            if (rows.Length == 0) {
                RenderHeader(rp.Canvas, visibleColumns, rendererPack.LeftEdgePixel, rendererPack.RightEdgePixel, rendererPack.RowHeightPixel);
                return;
            }

            // First visible row comes from the top of the view, truncated toward zero: Max -3.7
            // gives row 3; a positive Max starts at row 0.
            int startIndex = Math.Max(0, Math.Abs((int)(rowRange.Max <= 0 ? rowRange.Max : 0)));
            // When the view is scrolled past the last row, the method returns before drawing
            // anything, header included.
            if (startIndex > rows.Length - 1) {
                return;
            }

            // Last visible row from the bottom of the view, e.g. Min -12.4 gives 12, capped at the
            // last row index.
            int endIndex = Math.Min(rows.Length - 1, Math.Abs((int)rowRange.Min));
            iconStartPixel = 0;
            groupMarkers.Clear();

            for (int row = startIndex; row <= endIndex; row++) {
                DisplayedWatchlistRow displayedRow = rows[row];

                // Filtered and selected fills are drawn in that order, so a row that is both shows
                // the selection over the filter fill.
                if (displayedRow.IsFiltered) {
                    RendererUtilities.RenderRoundRow(
                        rp.Canvas,
                        watchlistStyle.FilteredFill,
                        rendererPack.LeftEdgePixel,
                        rendererPack.RightEdgePixel,
                        rendererPack.RowHeightPixel,
                        Axes.GetPixelY(row * -1));
                }

                if (displayedRow.IsSelected) {
                    RendererUtilities.RenderRoundRow(
                        rp.Canvas,
                        watchlistStyle.HighlightedFill,
                        rendererPack.LeftEdgePixel,
                        rendererPack.RightEdgePixel,
                        rendererPack.RowHeightPixel,
                        Axes.GetPixelY(row * -1));
                }
            }

            // The hover highlight is drawn at the adapter's Y coordinate, whether or not that row
            // lies within the computed range.
            if (watchlistAdapter.HighlightedYCoordinate != null) {
                RendererUtilities.RenderRoundRow(
                    rp.Canvas,
                    watchlistStyle.HighlightedFill,
                    rendererPack.LeftEdgePixel,
                    rendererPack.RightEdgePixel,
                    rendererPack.RowHeightPixel,
                    Axes.GetPixelY(watchlistAdapter.HighlightedYCoordinate.Value));
            }

            foreach (DisplayedSpreadsheetColumn column in visibleColumns) {
                // Each column is clipped to its own pixel span, so long text cannot spill into its
                // neighbour; the Restore below pairs with this Save.
                rp.Canvas.Save();
                rp.Canvas.ClipRect(
                    new SKRect(column.XLeftPixel, rendererPack.TopEdgePixel, column.XRightPixel, rendererPack.BottomEdgePixel),
                    SKClipOperation.Intersect,
                    false);

                for (int row = startIndex; row <= endIndex; row++) {
                    DisplayedWatchlistRow displayedRow = rows[row];
                    float rowCenterY = Axes.GetPixelY(row * -1);
                    // Reset for every row, so the icon width from the previous row does not shift
                    // this row's text.
                    iconStartPixel = k_TickerHorizontalPadding;

                    // Added during every column pass, so a grouped row can appear in the list more
                    // than once.
                    if (displayedRow.CurrencyPair.WatchlistGroup != WatchlistGroupType.None) {
                        groupMarkers.Add((displayedRow.CurrencyPair.WatchlistGroup, rowCenterY));
                    }

                    // Only the first column carries the exchange icon; it is drawn at the column's
                    // left edge, centred vertically on the row, and the text start moves right by
                    // the icon size.
                    if (column.Index == 0) {
                        SKImage? icon = iconProvider.Get(displayedRow.CurrencyPair.ExchangeType, k_IconPixelSize);
                        if (icon != null) {
                            iconStartPixel += k_IconPixelSize;
                            rp.Canvas.DrawImage(icon, column.XLeftPixel, rowCenterY - k_IconPixelSize / 2f);
                        }
                    }

                    string text = displayedRow.GetText(column.Index);
                    // Cells with no colour of their own fall back to the default spreadsheet text
                    // colour.
                    var color = displayedRow.GetColor(column.Index) ?? ThemeColorType.SpreadsheetText;
                    if (!string.IsNullOrEmpty(text)) {
                        RendererUtilities.RenderWatchlistText(
                            rp.Canvas,
                            watchlistStyle.GetTextPaint(color),
                            column.XLeftPixel + iconStartPixel,
                            rowCenterY,
                            text,
                            Alignment.MiddleLeft);
                    }
                }

                rp.Canvas.Restore();
            }

            // Drawn after the clip is restored, into the fixed strip between the left edge and the
            // left edge plus the fixed offset.
            foreach ((WatchlistGroupType group, float centerY) in groupMarkers) {
                RenderGroupFlag(
                    rp.Canvas,
                    rendererPack.LeftEdgePixel,
                    rendererPack.LeftEdgePixel + rendererPack.LeftFixedOffsetPixel,
                    rendererPack.RowHeightPixel,
                    centerY,
                    WatchlistUtilities.GetWatchlistGroupColor(group),
                    groupFlagPath);
            }

            // Rows with no group show a placeholder flag in the hover colour while the row is
            // hovered or pinned in the group picker.
            for (int row = startIndex; row <= endIndex; row++) {
                if (rows[row].CurrencyPair.WatchlistGroup != WatchlistGroupType.None) {
                    continue;
                }

                // Hover matches a row by truncating the highlighted Y: -4.6 gives row 4; positive
                // values never match.
                bool isHovered = watchlistAdapter.HighlightedYCoordinate is double highlightedY
                    && highlightedY <= 0
                    && Math.Abs((int)highlightedY) == row;
                // Only a WatchlistAdapter has a pinned picker row; any other adapter counts as not
                // pinned.
                bool isPinned = watchlistAdapter is WatchlistAdapter watchlist
                    && watchlist.GroupPickerPinnedRowIndex == row;

                if (!isHovered && !isPinned) {
                    continue;
                }

                float markerCenterY = Axes.GetPixelY(row * -1);
                RenderGroupFlag(
                    rp.Canvas,
                    rendererPack.LeftEdgePixel,
                    rendererPack.LeftEdgePixel + rendererPack.LeftFixedOffsetPixel,
                    rendererPack.RowHeightPixel,
                    markerCenterY,
                    watchlistStyle.WatchlistHoverGroupFlagFill,
                    groupFlagPath);
            }

            // Header goes last so it paints over any row drawn in the header band.
            RenderHeader(rp.Canvas, visibleColumns, rendererPack.LeftEdgePixel, rendererPack.RightEdgePixel, rendererPack.RowHeightPixel);
        }

        private void RenderGroupFlagColumnHeader(SKCanvas canvas, float columnLeft, float rowHeight, float columnWidth, float centerY) {
            // The flag header applies only to a WatchlistAdapter and only when the fixed strip has
            // positive width.
            if (watchlistAdapter is not WatchlistAdapter watchlist || columnWidth <= 0) {
                return;
            }

            if (watchlist.IsFlagHeaderHovered || watchlist.IsSortByFlagActive) {
                RendererUtilities.RenderRoundRow(
                    canvas,
                    watchlistStyle.HighlightedFill,
                    columnLeft,
                    columnLeft + columnWidth,
                    rowHeight,
                    centerY);
            }

            // Flag width is 55% of the column and its span is 4/3 of that width: a 24 pixel column
            // gives width 13.2, left 5.4 pixels in from the column, and the tip end 17.6 pixels
            // past that left.
            float flagWidth = columnWidth * 0.55f;
            float flagHeight = flagWidth * 4f / 3f;
            float flagHeightOffset = rowHeight * 0.7f;

            float left = columnLeft + columnWidth / 2f - flagWidth / 2f;
            float tipRight = left + flagHeight;
            // An active sort by flag uses the header text paint; otherwise the flag uses the hover
            // flag colour.
            SKPaint flagPaint = watchlist.IsSortByFlagActive
                ? watchlistStyle.TextPaintDisplay
                : watchlistStyle.WatchlistHoverGroupFlagFill;
            RenderGroupFlag(canvas, left, tipRight, flagHeightOffset, centerY, flagPaint, groupFlagPath);
        }

        /// <summary>
        /// Builds a swallowtail pennant: the tip sits at three quarters of the span, the height is
        /// two thirds of flagHeight, and the notch is halfway to the tip. Left 0, right 24, height
        /// 30, centre 50 gives tip x 18, top 40, bottom 60, notch at (9, 50).
        /// </summary>
        private static void RenderGroupFlag(SKCanvas canvas, float flagLeft, float flagRight, float flagHeight, float centerY, SKPaint paint, SKPath path) {
            float leftBound = flagLeft;
            float tipRight = flagRight - (flagRight - flagLeft) / 4f;
            float bottom = centerY + flagHeight / 3f;
            float top = centerY - flagHeight / 3f;
            float notchX = tipRight - (tipRight - leftBound) / 2f;

            // The shared path is emptied first, so earlier flags are not drawn again.
            path.Reset();
            path.MoveTo(leftBound, bottom);
            path.LineTo(tipRight, bottom);
            path.LineTo(notchX, centerY);
            path.LineTo(tipRight, top);
            path.LineTo(leftBound, top);
            path.Close();

            canvas.DrawPath(path, paint);
        }

        private void RenderHeader(SKCanvas canvas, IReadOnlyList<DisplayedSpreadsheetColumn> visibleColumns, float leftEdgePixel, float rightEdgePixel, float rowHeightPixel) {
            // Header band is half a row high and its text baseline sits at two thirds of a row: a
            // 30 pixel row gives 15 and 20.
            float headerHeight = rowHeightPixel / 2f;
            float headerCenterY = headerHeight + headerHeight / 3;
            // Background is drawn first and the separator fill over it in the same place.
            RendererUtilities.RenderRoundRow(canvas, watchlistStyle.BackgroundFill, leftEdgePixel, rightEdgePixel, rowHeightPixel, headerHeight);
            RendererUtilities.RenderRoundRow(canvas, watchlistStyle.SeparatorFill, leftEdgePixel, rightEdgePixel, rowHeightPixel, headerHeight);
            // The flag header fills the fixed strip, using the pack's fixed offset as its width.
            RenderGroupFlagColumnHeader(canvas, leftEdgePixel, rowHeightPixel, rendererPack.LeftFixedOffsetPixel, headerHeight);

            foreach (DisplayedSpreadsheetColumn column in visibleColumns) {
                canvas.Save();
                // The clip runs from the top edge down to one row height, keeping header text
                // inside its column.
                canvas.ClipRect(
                    new SKRect(column.XLeftPixel, rendererPack.TopEdgePixel, column.XRightPixel, rowHeightPixel),
                    SKClipOperation.Intersect,
                    false);

                if (column.IsMouseOver) {
                    RendererUtilities.RenderRoundRow(canvas, watchlistStyle.HighlightedFill, column.XLeftPixel, column.XRightPixel, rowHeightPixel, headerHeight);
                }

                RendererUtilities.RenderWatchlistText(canvas, watchlistStyle.TextPaintDisplay, column.XLeftPixel + k_TickerHorizontalPadding, headerCenterY, column.HeaderText, Alignment.LowerLeft);
                canvas.Restore();
            }
        }
    }
}
