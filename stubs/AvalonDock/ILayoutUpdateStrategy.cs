// Stand-in for AvalonDock's ILayoutUpdateStrategy (Dirkster.AvalonDock, not served): lets the
// application place new documents and tools itself. A Before* method that returns true has placed
// the content; false leaves it to the docking manager. BeforeInsertDocuments places several
// documents that arrive together.
namespace AvalonDock.Layout;

public interface ILayoutUpdateStrategy
{
    bool BeforeInsertAnchorable(LayoutRoot layout, LayoutAnchorable anchorableToShow, ILayoutContainer destinationContainer);

    void AfterInsertAnchorable(LayoutRoot layout, LayoutAnchorable anchorableShown);

    bool BeforeInsertDocument(LayoutRoot layout, LayoutDocument documentToShow, ILayoutContainer destinationContainer);

    void AfterInsertDocument(LayoutRoot layout, LayoutDocument documentToShow);

    bool BeforeInsertDocuments(LayoutRoot layout, IList<LayoutDocument> documentsToShow, ILayoutContainer destinationContainer);
}
