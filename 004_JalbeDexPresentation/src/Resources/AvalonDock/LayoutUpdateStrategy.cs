/*
 * Places AvalonDock anchorables and documents around one main document pane group, which the
 * constructor looks up in the manager's layout before registering the object as the manager's
 * layout strategy. The Before-insert callbacks rebuild that group's subtree by hand and return
 * true when they placed the content, or false to let AvalonDock place it. An ElementAdded handler
 * later collapses newly added document pane groups with a single child, except the main group. The
 * _isLayoutUpdateAvailable flag is cleared while a callback edits the tree, so no collapsing is
 * queued mid-rebuild. Dispose removes the ElementAdded subscription.
 */
using AvalonDock;
using AvalonDock.Layout;
using JalbeDex.ApplicationCore.Primitives.Enums.Application;
using JalbeDex.Presentation.ViewModels.Main;
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Threading;

namespace JalbeDex.Presentation.Resources.AvalonDock
{
    public class LayoutUpdateStrategy : ILayoutUpdateStrategy, IDisposable
    {
        private readonly DockingManager _dockingManager;
        private readonly LayoutDocumentPaneGroup _mainPaneGroup;
        /// <summary>
        /// Returns null when the constructor found no main group; in that case every Before-insert
        /// callback returns false.
        /// </summary>
        public LayoutDocumentPaneGroup GetMainPaneGroup() => _mainPaneGroup;
        /// <summary>
        /// Cleared by the Before-insert callbacks while they edit the tree and set back to true
        /// before they return; while it is false, LayoutElementAdded queues nothing.
        /// </summary>
        private bool _isLayoutUpdateAvailable = true;

        public LayoutUpdateStrategy(DockingManager manager)
        {
            _dockingManager = manager;

            // If no main group is found, the constructor stops here: the strategy is neither
            // assigned to the manager nor subscribed to ElementAdded, and _mainPaneGroup stays
            // null.
            if (AvalonDockLayoutUtils.TryFindMainPaneGroup(manager.Layout, out var mainPaneGroup) && mainPaneGroup != null)
                _mainPaneGroup = mainPaneGroup;
            else
                return;

            manager.LayoutUpdateStrategy = this;
            _dockingManager.Layout.ElementAdded += LayoutElementAdded;
        }

        /// <summary>
        /// The flag is read when the event fires, but the collapse itself is queued through
        /// BeginInvoke, so it runs later on the UI dispatcher rather than inside the layout change
        /// that raised the event.
        /// </summary>
        private void LayoutElementAdded(object sender, LayoutElementEventArgs args)
        {
            if (!_isLayoutUpdateAvailable) return;
            if (args.Element is LayoutFloatingWindow) return;
            App.Current.Dispatcher.BeginInvoke(() =>
            {
                if (args.Element is LayoutDocumentPaneGroup controlGroup)
                {
                    // A group with exactly one child that is not the main group is replaced in its
                    // parent by that child. For example, a group holding only one
                    // LayoutDocumentPane gives way to that pane.
                    if (controlGroup.ChildrenCount == 1 &&
                        !Equals(controlGroup, _mainPaneGroup))
                    {
                        controlGroup.Parent.ReplaceChild(controlGroup, controlGroup.Children.FirstOrDefault());
                    }
                }
            });
        }

        /// <summary>
        /// Auto-hide size and hover behaviour are set on every anchorable passed in, even on those
        /// then left to AvalonDock. Only content that is an InternalTabViewModel is placed here,
        /// and destinationContainer is not used.
        /// </summary>
        public bool BeforeInsertAnchorable(LayoutRoot layout, LayoutAnchorable anchorableToShow, ILayoutContainer destinationContainer)
        {
            anchorableToShow.AutoHideWidth = 512;
            anchorableToShow.AutoHideHeight = 256;
            anchorableToShow.CanShowOnHover = true;

            if (anchorableToShow.Content is not InternalTabViewModel internalVM)
                return false;

            if (_mainPaneGroup == null)
                return false;

            _isLayoutUpdateAvailable = false;

            LayoutAnchorablePane? pane;

            // Assets, TradeLog and Diary tabs ask for a pane with horizontal orientation next to
            // the main group. Every other tab type asks for a vertical one.
            if (internalVM.TabContentType is InternalTabContentType.Assets or InternalTabContentType.TradeLog
                or InternalTabContentType.Diary)
            {
                pane = AvalonDockLayoutUtils.FindOrCreateLAnchorablePane(layout, _mainPaneGroup, Orientation.Horizontal);
            }
            else
            {
                pane = AvalonDockLayoutUtils.FindOrCreateLAnchorablePane(layout, _mainPaneGroup, Orientation.Vertical);
            }

            // With no pane available, the anchorable is handed back to AvalonDock's own placement.
            if (pane == null)
            {
                _isLayoutUpdateAvailable = true;
                return false;
            }

            pane.Children.Add(anchorableToShow);
            anchorableToShow.IsActive = true;

            _isLayoutUpdateAvailable = true;
            return true;
        }

        public void AfterInsertAnchorable(LayoutRoot layout, LayoutAnchorable anchorableShown) { }

        /// <summary>
        /// Each document gets a new LayoutDocumentPane appended at the end of the main group, which
        /// is then made horizontal, so successive documents line up side by side.
        /// destinationContainer is ignored.
        /// </summary>
        public bool BeforeInsertDocument(LayoutRoot layout, LayoutDocument documentToShow, ILayoutContainer destinationContainer)
        {
            if (_mainPaneGroup == null)
                return false;

            _isLayoutUpdateAvailable = false;

            // A vertical main group first has its current children moved into one new vertical
            // group that becomes child 0, so the existing stack stays a single column once the
            // main group turns horizontal. Subgroups with one child are unwrapped on the way: for
            // children [A, G(B)] the new group holds [A, B].
            if (_mainPaneGroup.Orientation == Orientation.Vertical)
            {
                var horizontalGroup = new LayoutDocumentPaneGroup
                {
                    Orientation = Orientation.Vertical
                };

                foreach (var child in _mainPaneGroup.Children.ToArray())
                {
                    if (child is LayoutDocumentPaneGroup group && group.ChildrenCount == 1)
                    {
                        foreach (var docChild in group.Children.ToArray())
                        {
                            group.RemoveChild(docChild);
                            horizontalGroup.InsertChildAt(horizontalGroup.ChildrenCount, docChild);
                        }
                    }
                    else
                    {
                        horizontalGroup.InsertChildAt(horizontalGroup.ChildrenCount, child);
                    }

                    _mainPaneGroup.RemoveChild(child);
                }

                if (horizontalGroup.ChildrenCount > 0)
                {
                    _mainPaneGroup.InsertChildAt(0, horizontalGroup);
                }
            }

            // Worked example: a vertical main group [A, G(B)] ends as a horizontal group [V(A, B),
            // P], where P is the new pane holding the document.
            var newPane = new LayoutDocumentPane();
            newPane.InsertChildAt(0, documentToShow);
            _mainPaneGroup.InsertChildAt(_mainPaneGroup.ChildrenCount, newPane);

            _mainPaneGroup.Orientation = Orientation.Horizontal;
            _isLayoutUpdateAvailable = true;
            return true;
        }

        public void AfterInsertDocument(LayoutRoot layout, LayoutDocument documentToShow) { }

        /// <summary>
        /// Lays out a batch according to the ControlsLayoutType of the first document whose content
        /// is an InternalTabViewModel. Documents with other content do not influence that choice.
        /// </summary>
        public bool BeforeInsertDocuments(LayoutRoot layout, System.Collections.Generic.IList<LayoutDocument> documentsToShow, ILayoutContainer destinationContainer)
        {
            if (_mainPaneGroup == null)
                return false;

            _isLayoutUpdateAvailable = false;
            // An empty batch is handed back to AvalonDock.
            if (documentsToShow.Count <= 0)
            {
                _isLayoutUpdateAvailable = true;
                return false;
            }

            var viewModels = documentsToShow
                .Select(d => d.Content)
                .OfType<InternalTabViewModel>()
                .ToList();

            // When no document's content is an InternalTabViewModel, placement goes back to
            // AvalonDock.
            if (viewModels.Count == 0)
            {
                _isLayoutUpdateAvailable = true;
                return false;
            }

            var firstViewModel = viewModels[0];

            // When the view models disagree on ControlsLayoutType, each document is placed on its
            // own through BeforeInsertDocument, including any without an InternalTabViewModel.
            // That call also sets the flag back to true.
            if (viewModels != null && viewModels.Any(vm => vm.ControlsLayoutType != firstViewModel.ControlsLayoutType))
            {
                foreach (var doc in documentsToShow)
                {
                    BeforeInsertDocument(layout, doc, destinationContainer);
                }
                return true;
            }

            // Same regrouping of a vertical main group as in BeforeInsertDocument.
            if (_mainPaneGroup.Orientation == Orientation.Vertical)
            {
                var horizontalGroup = new LayoutDocumentPaneGroup
                {
                    Orientation = Orientation.Vertical
                };

                foreach (var child in _mainPaneGroup.Children.ToArray())
                {
                    if (child is LayoutDocumentPaneGroup group && group.ChildrenCount == 1)
                    {
                        foreach (var docChild in group.Children.ToArray())
                        {
                            group.RemoveChild(docChild);
                            horizontalGroup.InsertChildAt(horizontalGroup.ChildrenCount, docChild);
                        }
                    }
                    else
                    {
                        horizontalGroup.InsertChildAt(horizontalGroup.ChildrenCount, child);
                    }

                    _mainPaneGroup.RemoveChild(child);
                }

                if (horizontalGroup.ChildrenCount > 0)
                {
                    _mainPaneGroup.InsertChildAt(0, horizontalGroup);
                }
            }

            // A single document gets one pane, whatever its layout type.
            if (documentsToShow.Count == 1)
            {
                var newPane = new LayoutDocumentPane();
                newPane.InsertChildAt(0, documentsToShow[0]);
                _mainPaneGroup.InsertChildAt(_mainPaneGroup.ChildrenCount, newPane);
            }
            else
            {
                switch (firstViewModel.ControlsLayoutType)
                {
                    case ControlsLayoutType.Horizontal:
                        // Two documents each get their own pane, side by side in a horizontal
                        // group.
                        if (documentsToShow.Count == 2)
                        {
                            var paneH1 = new LayoutDocumentPane();
                            paneH1.InsertChildAt(0, documentsToShow[0]);

                            var paneH2 = new LayoutDocumentPane();
                            paneH2.InsertChildAt(0, documentsToShow[1]);

                            var horizontalGroup = new LayoutDocumentPaneGroup
                            {
                                Orientation = Orientation.Horizontal
                            };
                            horizontalGroup.Children.Add(paneH1);
                            horizontalGroup.Children.Add(paneH2);

                            _mainPaneGroup.InsertChildAt(_mainPaneGroup.ChildrenCount, horizontalGroup);
                        }
                        else if (documentsToShow.Count == 3)
                        {
                            // Three documents are split into two rows of a vertical group. When
                            // the first is a Chart, it takes the whole top row and the other two
                            // share the bottom row. Otherwise the first two share the top row and
                            // the third takes the bottom one.
                            var groupIsSelected = firstViewModel.TabContentType == InternalTabContentType.Chart;
                            var mainVerticalGroup = new LayoutDocumentPaneGroup
                            {
                                Orientation = Orientation.Vertical
                            };

                            if (groupIsSelected)
                            {
                                var pane1 = new LayoutDocumentPane();
                                pane1.InsertChildAt(0, documentsToShow[0]);
                                // Replaces the pane's starting DockHeight with half of its value
                                // in star units. For example, a starting value of 1 becomes a
                                // weight of 0.5*.
                                pane1.DockHeight = new System.Windows.GridLength(pane1.DockHeight.Value / 2, System.Windows.GridUnitType.Star);


                                var pane2 = new LayoutDocumentPane();
                                pane2.InsertChildAt(0, documentsToShow[1]);

                                var pane3 = new LayoutDocumentPane();
                                pane3.InsertChildAt(0, documentsToShow[2]);

                                var horizontalGroup = new LayoutDocumentPaneGroup
                                {
                                    Orientation = Orientation.Horizontal
                                };
                                horizontalGroup.Children.Add(pane2);
                                horizontalGroup.Children.Add(pane3);

                                mainVerticalGroup.Children.Add(pane1);
                                mainVerticalGroup.Children.Add(horizontalGroup);
                            }
                            else
                            {
                                var pane1 = new LayoutDocumentPane();
                                pane1.InsertChildAt(0, documentsToShow[0]);

                                var pane2 = new LayoutDocumentPane();
                                pane2.InsertChildAt(0, documentsToShow[1]);

                                var pane3 = new LayoutDocumentPane();
                                pane3.InsertChildAt(0, documentsToShow[2]);
                                // Here the halved star height goes to the bottom pane instead of
                                // the top one.
                                pane3.DockHeight = new System.Windows.GridLength(pane3.DockHeight.Value / 2, System.Windows.GridUnitType.Star);

                                var horizontalGroup = new LayoutDocumentPaneGroup
                                {
                                    Orientation = Orientation.Horizontal
                                };
                                horizontalGroup.Children.Add(pane1);
                                horizontalGroup.Children.Add(pane2);

                                mainVerticalGroup.Children.Add(horizontalGroup);
                                mainVerticalGroup.Children.Add(pane3);
                            }

                            _mainPaneGroup.InsertChildAt(_mainPaneGroup.ChildrenCount, mainVerticalGroup);
                        }
                        else
                        {
                            // Horizontal batches of four or more documents are left to AvalonDock.
                            _isLayoutUpdateAvailable = true;
                            return false;
                        }
                        break;

                    case ControlsLayoutType.Vertical:
                        // Vertical layout handles only two documents. The first sits alone in a
                        // horizontal row group on top, and the second sits below it with its star
                        // height halved.
                        if (documentsToShow.Count == 2)
                        {
                            var paneV1 = new LayoutDocumentPane();
                            paneV1.InsertChildAt(0, documentsToShow[0]);

                            var paneV2 = new LayoutDocumentPane();
                            paneV2.InsertChildAt(0, documentsToShow[1]);
                            paneV2.DockHeight = new System.Windows.GridLength(paneV2.DockHeight.Value / 2, System.Windows.GridUnitType.Star);


                            var firstRow = new LayoutDocumentPaneGroup
                            {
                                Orientation = Orientation.Horizontal
                            };
                            firstRow.Children.Add(paneV1);

                            var mainVerticalGroup = new LayoutDocumentPaneGroup
                            {
                                Orientation = Orientation.Vertical
                            };
                            mainVerticalGroup.Children.Add(firstRow);
                            mainVerticalGroup.Children.Add(paneV2);

                            _mainPaneGroup.InsertChildAt(_mainPaneGroup.ChildrenCount, mainVerticalGroup);
                        }
                        else
                        {
                            // Vertical batches of three or more documents go back to AvalonDock.
                            _isLayoutUpdateAvailable = true;
                            return false;
                        }
                        break;

                    // Any other ControlsLayoutType value is not handled here.
                    default:
                        _isLayoutUpdateAvailable = true;
                        return false;
                }
            }

            // As in BeforeInsertDocument, the main group ends horizontal, so the new block sits to
            // the right of the content already there.
            _mainPaneGroup.Orientation = Orientation.Horizontal;
            _isLayoutUpdateAvailable = true;
            return true;
        }

        /// <summary>
        /// Removes only the ElementAdded handler. The manager's LayoutUpdateStrategy property is
        /// not reset here.
        /// </summary>
        public void Dispose()
        {
            _dockingManager.Layout.ElementAdded -= LayoutElementAdded;
        }
    }
}
