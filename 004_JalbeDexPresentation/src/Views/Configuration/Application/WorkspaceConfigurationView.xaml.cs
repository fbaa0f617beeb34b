/*
 * Code-behind for a workspace configuration control that lets the user reorder exchange rows by
 * dragging them by a named handle. A press on a row's ExchangeDragHandle records the start point
 * and row model; once movement passes the system drag thresholds, a WPF drag-drop starts carrying
 * the model under a private data format, a translucent ghost of the row is drawn in the list's
 * adorner layer, and the source row is dimmed. A drop on another row looks up both models in the
 * view model's AllowedAggregatedExchangesSet and calls MoveExchange with their indexes. Drag state
 * lives in instance fields and is cleared when the drag ends.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using JalbeDex.ApplicationCore.Primitives.Models.Watchlist;
using JalbeDex.Presentation.ViewModels.Configuration.Application;

namespace JalbeDex.Presentation.Views.Configuration.Application
{
    public partial class WorkspaceConfigurationView : UserControl
    {
        /// <summary>
        /// Private format key, so the row handlers accept only drags started by this view and give
        /// other drag data the None effect.
        /// </summary>
        private const string ExchangeRowDragFormat = "JalbeDex.WorkspaceExchangeRow";

        /// <summary>
        /// These three are set together on a handle press and cleared together by ResetDragStart;
        /// the start point is in the pressed row's coordinates.
        /// </summary>
        private Point? _exchangeDragStart;
        private WatchlistMultiAdderModel? _exchangeDragSource;
        private FrameworkElement? _exchangeDragSourceElement;
        /// <summary>
        /// Non-null only during a drag, and only when the list control and its adorner layer were
        /// found.
        /// </summary>
        private DragGhostAdorner? _dragGhost;
        private AdornerLayer? _dragGhostLayer;
        /// <summary>
        /// Set by the list's Loaded event; without it no ghost is shown, but dragging and dropping
        /// still work.
        /// </summary>
        private ItemsControl? _exchangeListControl;

        public WorkspaceConfigurationView()
        {
            InitializeComponent();
        }

        private void ExchangeRow_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is not FrameworkElement element ||
                element.DataContext is not WatchlistMultiAdderModel model)
            {
                return;
            }

            // Presses outside the handle record nothing, so clicks on the rest of the row never
            // start a drag.
            if (!IsOnDragHandle(element, e))
            {
                return;
            }

            _exchangeDragStart = e.GetPosition(element);
            _exchangeDragSource = model;
            _exchangeDragSourceElement = element;
        }

        private void ExchangeRow_OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Moving with the button up clears a pending start, for example after a handle press
            // released before passing the threshold.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                ResetDragStart();
                return;
            }

            if (_exchangeDragStart is not { } start || _exchangeDragSource is null)
            {
                return;
            }

            if (sender is not FrameworkElement element)
            {
                return;
            }

            Point current = e.GetPosition(element);
            // The drag waits only while both axes stay under their thresholds; with 4-pixel
            // thresholds, moving 5 right and 0 down starts it.
            if (Math.Abs(current.X - start.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(current.Y - start.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            DataObject dataObject = new DataObject(ExchangeRowDragFormat, _exchangeDragSource);

            ShowDragGhost(element);

            double previousOpacity = element.Opacity;
            // The row is dimmed for the drag and its own opacity is put back in the finally block.
            element.Opacity = 0.35;

            try
            {
                // DoDragDrop blocks until the drop or cancel completes, so the finally block runs
                // once the whole drag is over and restores state even if a drop handler throws.
                DragDrop.DoDragDrop(element, dataObject, DragDropEffects.Move);
            }
            finally
            {
                element.Opacity = previousOpacity;
                HideDragGhost();
                ResetDragStart();
            }
        }

        private void ExchangeList_OnLoaded(object sender, RoutedEventArgs e)
        {
            _exchangeListControl = sender as ItemsControl;
        }

        private void ExchangeList_OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Clears the field only if it still holds this list, so an Unloaded from a replaced
            // list does not drop the newer one.
            if (ReferenceEquals(_exchangeListControl, sender))
            {
                _exchangeListControl = null;
            }
        }

        private void ExchangeList_OnPreviewDragOver(object sender, DragEventArgs e)
        {
            if (_dragGhost is null || _exchangeListControl is null)
            {
                return;
            }

            // Passes the pointer in list coordinates; the adorner adds its own offset.
            Point current = e.GetPosition(_exchangeListControl);
            _dragGhost.UpdatePosition(current);
        }

        private void ExchangeList_OnPreviewDragLeave(object sender, DragEventArgs e)
        {
        }

        private void ExchangeRow_OnDragOver(object sender, DragEventArgs e)
        {
            // Marking the event handled stops DragOver from routing on to ancestors, which could
            // otherwise change the effect shown.
            e.Effects = e.Data.GetDataPresent(ExchangeRowDragFormat)
                ? DragDropEffects.Move
                : DragDropEffects.None;
            e.Handled = true;
        }

        private void ExchangeRow_OnDrop(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(ExchangeRowDragFormat))
            {
                return;
            }

            if (e.Data.GetData(ExchangeRowDragFormat) is not WatchlistMultiAdderModel source)
            {
                return;
            }

            if (sender is not FrameworkElement element ||
                element.DataContext is not WatchlistMultiAdderModel target)
            {
                return;
            }

            if (base.DataContext is not WorkspaceConfigurationViewModel viewModel)
            {
                return;
            }

            // Dropping a row onto itself changes nothing.
            if (ReferenceEquals(source, target))
            {
                return;
            }

            int sourceIndex = viewModel.AllowedAggregatedExchangesSet.IndexOf(source);
            int targetIndex = viewModel.AllowedAggregatedExchangesSet.IndexOf(target);
            // IndexOf gives -1 for a model not in the set, and then nothing moves.
            if (sourceIndex < 0 || targetIndex < 0)
            {
                return;
            }

            // Both indexes are read before the move; dragging the first row onto the fourth passes
            // (0, 3), and how other rows shift is up to MoveExchange.
            viewModel.MoveExchange(sourceIndex, targetIndex);
            e.Handled = true;
        }

        private void ShowDragGhost(FrameworkElement source)
        {
            if (_exchangeListControl is null)
            {
                return;
            }

            // GetAdornerLayer returns null when no adorner layer sits above the list, and then no
            // ghost is drawn.
            _dragGhostLayer = AdornerLayer.GetAdornerLayer(_exchangeListControl);
            if (_dragGhostLayer is null)
            {
                return;
            }

            _dragGhost = new DragGhostAdorner(_exchangeListControl, source);
            _dragGhostLayer.Add(_dragGhost);
        }

        private void HideDragGhost()
        {
            if (_dragGhost is not null && _dragGhostLayer is not null)
            {
                // Both fields are cleared afterwards whether or not removal ran, so the next drag
                // starts with no ghost left over.
                _dragGhostLayer.Remove(_dragGhost);
            }

            _dragGhost = null;
            _dragGhostLayer = null;
        }

        private void ResetDragStart()
        {
            _exchangeDragStart = null;
            _exchangeDragSource = null;
            _exchangeDragSourceElement = null;
        }

        private static bool IsOnDragHandle(DependencyObject hitRoot, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is not DependencyObject current)
            {
                return false;
            }

            // Walks up from the element under the mouse until it reaches the row, trying the
            // visual parent first and the logical parent when that is null; a handle outside the
            // row never matches, and running out of parents returns false.
            while (current is not null && !ReferenceEquals(current, hitRoot))
            {
                if (current is FrameworkElement fe && fe.Name == "ExchangeDragHandle")
                {
                    return true;
                }

                current = VisualTreeHelper.GetParent(current) ?? LogicalTreeHelper.GetParent(current);
            }

            return false;
        }

        /// <summary>
        /// Adorner holding one rectangle painted with a live VisualBrush of the dragged row; it and
        /// the rectangle are not hit-testable, so drag events reach the rows beneath.
        /// </summary>
        private sealed class DragGhostAdorner : Adorner
        {
            private readonly Rectangle _ghost;
            private Point _location;

            public DragGhostAdorner(UIElement adornedElement, FrameworkElement source)
                : base(adornedElement)
            {
                VisualBrush brush = new VisualBrush(source)
                {
                    Opacity = 0.85,
                    Stretch = Stretch.None,
                    AlignmentX = AlignmentX.Left,
                    AlignmentY = AlignmentY.Top,
                };

                // The size copies the row's rendered size at drag start, and Stretch None with
                // top-left alignment draws the brush at 1:1 scale.
                _ghost = new Rectangle
                {
                    Width = source.ActualWidth,
                    Height = source.ActualHeight,
                    Fill = brush,
                    IsHitTestVisible = false,
                    Effect = new DropShadowEffect
                    {
                        BlurRadius = 8,
                        ShadowDepth = 2,
                        Opacity = 0.45,
                    },
                };

                AddVisualChild(_ghost);
                IsHitTestVisible = false;
            }

            public void UpdatePosition(Point location)
            {
                // Offsets the ghost 8 right and 4 down from the pointer; a pointer at (100, 50)
                // puts its top-left corner at (108, 54).
                _location = new Point(location.X + 8, location.Y + 4);
                // Updating through the layer re-runs layout for the list's adorners, which calls
                // ArrangeOverride with the new location.
                if (Parent is AdornerLayer layer)
                {
                    layer.Update(AdornedElement);
                }
                else
                {
                    InvalidateArrange();
                }
            }

            protected override int VisualChildrenCount => 1;

            /// <summary>
            /// The index is ignored because the rectangle is the only child.
            /// </summary>
            protected override Visual GetVisualChild(int index) => _ghost;

            protected override Size MeasureOverride(Size constraint)
            {
                _ghost.Measure(constraint);
                return _ghost.DesiredSize;
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                // Places the rectangle at the stored location at its desired size, whatever
                // finalSize is.
                _ghost.Arrange(new Rect(_location, _ghost.DesiredSize));
                return finalSize;
            }
        }
    }
}
