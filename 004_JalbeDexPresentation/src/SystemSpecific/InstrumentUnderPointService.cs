using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.Presentation.SystemSpecific.StateServices;
using JalbeDex.Presentation.ViewModels.Base;
using JalbeDex.Presentation.ViewModels.Main;
using System.Windows;
using System.Windows.Media;

namespace JalbeDex.Presentation.SystemSpecific
{
    /// <summary>
    /// Finds the <see cref="CurrencyPair"/> of the instrument (chart, depth, etc.) under a screen position.
    /// </summary>
    /// <remarks>
    /// Uses WPF visual tree <see cref="VisualTreeHelper.HitTest"/> to identify <see cref="InstrumentViewModelBase"/>,
    /// which provide the actual <see cref="CurrencyPair"/>.
    /// 
    /// Resolution priority:
    /// 1. Direct hit under cursor
    /// 2. If nothing hit — DataContext of active instrument in current workspace (for buttons/panels outside instrument).
    /// 
    /// Works with multiple windows and workspaces via <see cref="ApplicationStateService"/>.
    /// </remarks>
    public class InstrumentUnderPointService
    {
        private readonly ApplicationStateService _applicationStateService;

        public InstrumentUnderPointService(ApplicationStateService applicationStateService)
        {
            _applicationStateService = applicationStateService;
        }

        /// <summary>
        /// Attempts to retrieve the <see cref="CurrencyPair"/> under the specified screen coordinates.
        /// Used by excel.
        /// </summary>
        /// <param name="screenX">X coordinate on the screen (in pixels).</param>
        /// <param name="screenY">Y coordinate on the screen (in pixels).</param>
        /// <param name="allowFallbackToWorkspace">
        /// If no instrument was found at this point, allow a fallback to any `InstrumentViewModelBase` in the workspace.
        /// For Excel RTD this is usually <c>false</c> — so we don't mistakenly assign a pair from another card.
        /// </param>
        public CurrencyPair? GetCurrencyPairUnderScreenPoint(double screenX, double screenY, bool allowFallbackToWorkspace = true)
        {
            var screenPoint = new Point(screenX, screenY);

            // The sequence is materialised once, because it is scanned again both for the active
            // window and for the filtered ordering.
            List<(Window Window, WorkspaceManagerViewModel Manager)> candidates = _applicationStateService.GetWorkspaceWindows().ToList();

            // The elements are value tuples, so when no window is active FirstOrDefault yields a
            // default tuple whose Window is null rather than a null result.
            var active = candidates.FirstOrDefault(w => w.Window.IsActive);
            List<(Window Window, WorkspaceManagerViewModel Manager)> ordered;

            // When an active window exists and contains the point, only that window is searched.
            // Otherwise all candidate windows that contain the point are ordered and searched.
            if (active.Window != null && IsWindowCandidateForPoint(active.Window, screenPoint)) // if there's an active window - we prefer searching in it first.
            {
                ordered = new List<(Window, WorkspaceManagerViewModel)> { (active.Window, active.Manager) };
            }
            else // otherwise we sort all windows: mainWindow first, the rest by GUID (for stability).
            {
                // OrderByDescending on a bool puts true first, so the main window leads. The Guid
                // then gives a repeatable order among the other windows.
                ordered = candidates
                    .Where(w => IsWindowCandidateForPoint(w.Window, screenPoint))
                    .OrderByDescending(w => w.Window == Application.Current?.MainWindow)
                    .ThenBy(w => w.Manager.WindowSaveModel.Guid)
                    .ToList();
            }
            
            foreach (var (window, manager) in ordered)
            {
                var pair = TryResolvePairFromHitTest(window, manager, screenPoint);
                if (pair is not null)
                    return pair;
            }

            // If there is no direct hit under the cursor — we fall back to the workspace only when allowed.
            // In Excel we do NOT allow "a random instrument from the workspace", as this is inaccurate
            if (allowFallbackToWorkspace)
                return GetPairFromActiveWorkspace(ordered);

            // Reached only when no instrument was found and the fallback is disabled.
            return null;
        }

        /// <summary>
        /// Retrieves the <see cref="CurrencyPair"/> under the specified screen rectangle.
        /// Evaluates the center of the rectangle.
        /// </summary>
        public CurrencyPair? GetCurrencyPairUnderScreenRect(double left, double top, double width, double height, bool allowFallbackToWorkspace = true)
        {
            // The centre is left plus half the width: left=100 and width=50 give X=125. A zero
            // width evaluates the left edge itself.
            double centerX = left + width / 2;
            double centerY = top + height / 2;
            return GetCurrencyPairUnderScreenPoint(centerX, centerY, allowFallbackToWorkspace);
        }

        /// <summary>
        /// Recursively searches up the visual tree for the nearest <see cref="FrameworkElement"/>.<c>DataContext</c> of type <typeparamref name="T"/>.
        /// Used to find the <see cref="InstrumentViewModelBase"/> containing the hit-elements.
        /// </summary>
        private static T? FindClosestDataContext<T>(DependencyObject? start) where T : class
        {
            for (var current = start; current != null; current = VisualTreeHelper.GetParent(current))
            {
                // DataContext is inherited, so many descendants share the same context. The walk
                // stops at the first element whose context is a T, which is the nearest one.
                if (current is FrameworkElement fe && fe.DataContext is T t)
                    return t;
            }

            return null;
        }

        /// <summary>
        /// Determines whether the specified screen <paramref name="screenPoint"/> falls within the visible bounds of the provided <paramref name="window"/>.
        /// Returns <c>false</c> if the window is not loaded, not visible, not attached to a presentation source, or minimized.
        /// </summary>
        private static bool IsWindowCandidateForPoint(Window window, Point screenPoint)
        {
            if (!window.IsLoaded || !window.IsVisible || window.WindowState == WindowState.Minimized)
                return false;

            // PointToScreen throws InvalidOperationException on a visual with no
            // PresentationSource, so this check must stay ahead of the coordinate conversion
            // below.
            if (PresentationSource.FromVisual(window) is null)
                return false;

            var tl = window.PointToScreen(new Point(0, 0));
            var br = window.PointToScreen(new Point(window.ActualWidth, window.ActualHeight));

            // PointToScreen can return corners in swapped order, for example under a mirrored
            // layout. Min and Abs normalise the rectangle: tl.X=900 and br.X=100 give X=100 and
            // Width=800.
            var rect = new Rect(
                Math.Min(tl.X, br.X),
                Math.Min(tl.Y, br.Y),
                Math.Abs(br.X - tl.X),
                Math.Abs(br.Y - tl.Y));

            return rect.Contains(screenPoint);
        }

        /// <summary>
        /// Resolves the <see cref="CurrencyPair"/> under a given screen point in a specific window by hit-testing the visual tree.
        /// 
        /// Logic flow:
        /// 1. First, checks if there's a direct hit on an <see cref="InstrumentViewModelBase"/> under the cursor that belongs to the
        ///    internal documents of the active workspace tab — returns its <see cref="CurrencyPair"/> if found.
        /// 
        /// 2. If no direct hit:
        ///    - Walks the internal documents of the active workspace tab in reverse order and, for each <see cref="InstrumentViewModelBase"/>,
        ///      locates its visual element and checks whether the cursor lies within its screen bounds.
        ///      Returns the first matching <see cref="CurrencyPair"/>.
        /// 
        /// All checks require the resulting <see cref="CurrencyPair"/> to pass <see cref="IsValidPair"/> (non-null, non-empty symbol).
        /// Coordinates are converted via <c>PointFromScreen</c> before hit-testing.
        /// Handles multiple windows / workspaces correctly because we only search inside the specified window.
        /// Returns <c>null</c> if no valid pair found in this window (caller will move to next candidate or final fallback).
        /// </summary>
        private static CurrencyPair? TryResolvePairFromHitTest(Window window, WorkspaceManagerViewModel manager, Point screenPoint)
        {
            Visual? root = window;
            if (root is null)
                return null;

            // HitTest expects window-relative coordinates, while the input is in screen pixels. At
            // 150% scaling, a point 300 px right of the window origin becomes 200 DIPs.
            var windowPoint = window.PointFromScreen(screenPoint);

            // HitTest returns null when nothing hit-testable lies under the point. In that case
            // only the bounds scan below can still find an instrument.
            var hit = VisualTreeHelper.HitTest(root, windowPoint)?.VisualHit;
            if (hit is not null)
            {
                var fromHit = FindClosestDataContext<InstrumentViewModelBase>(hit);
                if (fromHit is not null && IsValidPair(fromHit.SelectedCurrencyPair))
                {
                    var activeTab = manager.ActiveWorkspaceTab as WorkspaceTabViewModel;
                    // A hit is accepted only if its view model is one of the active tab's
                    // documents. Hits on other view models fall through to the bounds scan rather
                    // than returning.
                    if (activeTab is not null && activeTab.InternalDocuments.Any(t => t.CurrentContentViewModel == fromHit))
                        return fromHit.SelectedCurrencyPair;
                }
            }

            var workspace = manager.ActiveWorkspaceTab as WorkspaceTabViewModel;
            if (workspace is null)
                return null;

            // The documents are walked from last to first, so when bounds overlap, a later
            // document wins over an earlier one.
            for (var i = workspace.InternalDocuments.Count - 1; i >= 0; i--)
            {
                var instrument = workspace.InternalDocuments[i].CurrentContentViewModel as InstrumentViewModelBase;
                if (instrument is null)
                    continue;

                // This is a full depth-first walk of the window for every document, so its cost
                // grows with documents times visual tree size.
                var element = FindVisualWithDataContext(window, instrument);
                if (element is null)
                    continue;

                var tl = element.PointToScreen(new Point(0, 0));
                var br = element.PointToScreen(new Point(element.ActualWidth, element.ActualHeight));

                var rect = new Rect(
                    Math.Min(tl.X, br.X),
                    Math.Min(tl.Y, br.Y),
                    Math.Abs(br.X - tl.X),
                    Math.Abs(br.Y - tl.Y));
                
                // The point must lie inside the element and the pair must be valid. A document
                // whose bounds contain the point but whose pair is invalid is skipped, and the
                // scan goes on to earlier documents.
                if (rect.Contains(screenPoint) && IsValidPair(instrument.SelectedCurrencyPair))
                    return instrument.SelectedCurrencyPair;
            }

            return null;
        }

        /// <summary>
        /// Fallback method to retrieve a <see cref="CurrencyPair"/> from the currently active workspace when no pair is found under the cursor.
        /// 
        /// Flow:
        /// 1. Looks for a candidate window that is active.
        ///    If found → uses <see cref="TryGetPairFromWorkspace"/> on its <see cref="WorkspaceManagerViewModel"/>.
        /// 2. If that yields nothing (e.g. user clicked into another app) → iterate through ALL candidates and try <see cref="TryGetPairFromWorkspace"/> on each.
        ///    This is a fallback for scenarios like BatchEditWindow that open separately from the main workspace (user opened the batch edit window — hovers over instruments in main workspace).
        /// 
        /// This fallback is useful when the screen point is inside a workspace window but outside any specific instrument (e.g., hovering over tab headers, spaces, side panels).
        /// </summary>
        private static CurrencyPair? GetPairFromActiveWorkspace(IReadOnlyList<(Window Window, WorkspaceManagerViewModel Manager)> candidates)
        {
            // If there is a window from candidates that is also Active — we will take its workspace first.
            var active = candidates.FirstOrDefault(w => w.Window.IsActive).Manager;
            // Manager is null here when no candidate is active, because of the default tuple.
            // Also, when ordered came from the active-window branch, it holds just that one
            // window.
            if (active is not null)
            {
                var pair = TryGetPairFromWorkspace(active);
                if (pair is not null)
                    return pair;
            }

            // BatchEdit may have opened and lost focus.
            foreach (var (_, mgr) in candidates)
            {
                var pair = TryGetPairFromWorkspace(mgr);
                if (pair is not null)
                    return pair;
            }

            return null;
        }

        /// <summary>
        /// Attempts to retrieve the selected <see cref="CurrencyPair"/> from the specified workspace manager.
        /// We follow this order:
        /// 1. Active internal tab (<c>ActiveInternalTab</c>) — if it contains an <see cref="InstrumentViewModelBase"/> with a valid pair, return it.
        /// 2. If the active tab does not provide a valid pair, search all internal documents for any <see cref="InstrumentViewModelBase"/> (filtered for valid pair).
        /// Used by <see cref="GetPairFromActiveWorkspace"/> for both the active-window and iteration fallbacks.
        /// </summary>
        private static CurrencyPair? TryGetPairFromWorkspace(WorkspaceManagerViewModel manager)
        {
            // A null ActiveWorkspaceTab or a tab of another type ends the search for this manager.
            if (manager.ActiveWorkspaceTab is not WorkspaceTabViewModel workspace)
                return null;

            if (workspace.ActiveInternalTab?.CurrentContentViewModel is InstrumentViewModelBase active && IsValidPair(active.SelectedCurrencyPair))
                return active.SelectedCurrencyPair;

            // The first document in list order with a valid pair wins. This is the opposite of the
            // reverse order used by the bounds scan.
            return workspace.InternalDocuments
                .Select(tab => tab.CurrentContentViewModel)
                .OfType<InstrumentViewModelBase>()
                .FirstOrDefault(vm => IsValidPair(vm.SelectedCurrencyPair))
                ?.SelectedCurrencyPair;
        }

        /// <summary>
        /// Checks if the specified <see cref="CurrencyPair"/> is valid.
        /// Valid means it's not null, has a non-null and non-empty <see cref="CurrencyPair.DisplaySymbol "/>.
        /// </summary>
        private static bool IsValidPair(CurrencyPair? pair) =>
            pair is not null && !string.IsNullOrEmpty(pair.DisplaySymbol);

        /// <summary>
        /// Recursively searches the visual tree of <paramref name="root"/> for the first <see cref="FrameworkElement"/>
        /// whose <see cref="FrameworkElement.DataContext"/> is reference-equal (<c>==</c>) to <paramref name="targetDataContext"/>.
        /// 
        /// Used as a fallback in hit-testing to locate which UI element corresponds to a specific <see cref="InstrumentViewModelBase"/>
        /// (e.g., to check its screen bounds for point inclusion) when direct hit-testing under the cursor fails.
        /// 
        /// Performs depth-first search using <see cref="VisualTreeHelper"/> traversal.
        /// Returns the first match or <c>null</c> if none found in the subtree.
        /// </summary>
        private static FrameworkElement? FindVisualWithDataContext(DependencyObject root, object targetDataContext)
        {
            // The check is pre-order, so an ancestor is matched before its children. Because
            // DataContext inherits, this returns the outermost element carrying the view model,
            // whose bounds cover the whole instrument.
            if (root is FrameworkElement fe && ReferenceEquals(fe.DataContext, targetDataContext))
                return fe;

            var count = VisualTreeHelper.GetChildrenCount(root);
            for (var i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(root, i);
                var found = FindVisualWithDataContext(child, targetDataContext);
                
                if (found is not null) 
                    return found;
            }

            return null;
        }
    }
}
