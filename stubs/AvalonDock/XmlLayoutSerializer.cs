// Stand-in for AvalonDock's XmlLayoutSerializer (Dirkster.AvalonDock, not served): writes a
// docking manager's layout as XML and reads it back. Elements are named after the layout classes
// (the root panel as RootPanel); sizes are written as grid lengths ("1*", "0.5*", "512").
// Each saved document or tool is offered to LayoutSerializationCallback, which gives it its
// content or cancels it.
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Linq;

namespace AvalonDock.Layout.Serialization;

public class LayoutSerializationCallbackEventArgs : EventArgs
{
    public LayoutSerializationCallbackEventArgs(LayoutContent model, object? previousContent)
    {
        Model = model;
        Content = previousContent;
    }

    public LayoutContent Model { get; }

    public object? Content { get; set; }

    public bool Cancel { get; set; }
}

public class XmlLayoutSerializer
{
    private static readonly GridLengthConverter LengthConverter = new();
    private readonly DockingManager _manager;

    public XmlLayoutSerializer(DockingManager manager)
    {
        _manager = manager;
    }

    public event EventHandler<LayoutSerializationCallbackEventArgs>? LayoutSerializationCallback;

    public void Serialize(TextWriter writer)
    {
        // This stub always writes the sides, floating windows and hidden tools empty; AvalonDock
        // writes what they hold.
        var root = new XElement("LayoutRoot",
            WriteGroup("RootPanel", _manager.Layout.RootPanel),
            new XElement("TopSide"),
            new XElement("RightSide"),
            new XElement("LeftSide"),
            new XElement("BottomSide"),
            new XElement("FloatingWindows"),
            new XElement("Hidden"));
        using var xmlWriter = XmlWriter.Create(writer, new XmlWriterSettings { Indent = true });
        new XDocument(root).Save(xmlWriter);
    }

    public void Deserialize(TextReader reader)
    {
        var document = XDocument.Load(reader);
        var layout = new LayoutRoot();
        // This stub reads only RootPanel; AvalonDock also restores the sides, floating windows and
        // hidden anchorables.
        if (document.Root?.Element("RootPanel") is { } rootPanel)
            layout.RootPanel = (LayoutPanel)ReadElement(rootPanel, new LayoutPanel())!;
        _manager.Layout = layout;
    }

    private static XElement WriteGroup(string name, ILayoutContainer group)
    {
        var element = new XElement(name);
        if (group is ILayoutOrientableGroup orientable)
            element.SetAttributeValue("Orientation", orientable.Orientation.ToString());
        if (group is ILayoutPanelElement positionable)
            WriteSizes(element, positionable);
        if (group is LayoutDocumentPane documentPane && documentPane.SelectedContentIndex >= 0)
            element.SetAttributeValue("SelectedContentIndex", documentPane.SelectedContentIndex);
        if (group is LayoutAnchorablePane anchorablePane && anchorablePane.SelectedContentIndex >= 0)
            element.SetAttributeValue("SelectedContentIndex", anchorablePane.SelectedContentIndex);
        foreach (var child in group.Children)
        {
            element.Add(child switch
            {
                LayoutContent content => WriteContent(content),
                ILayoutContainer container => WriteGroup(container.GetType().Name, container),
                _ => null,
            });
        }
        return element;
    }

    private static XElement WriteContent(LayoutContent content)
    {
        var element = new XElement(content.GetType().Name);
        element.SetAttributeValue("Title", content.Title);
        element.SetAttributeValue("ContentId", content.ContentId);
        if (content is LayoutAnchorable anchorable)
        {
            element.SetAttributeValue("AutoHideWidth", anchorable.AutoHideWidth.ToString(CultureInfo.InvariantCulture));
            element.SetAttributeValue("AutoHideHeight", anchorable.AutoHideHeight.ToString(CultureInfo.InvariantCulture));
            element.SetAttributeValue("CanShowOnHover", anchorable.CanShowOnHover);
        }
        return element;
    }

    private static void WriteSizes(XElement element, ILayoutPanelElement positionable)
    {
        var defaultLength = new GridLength(1, GridUnitType.Star);
        if (positionable.DockWidth != defaultLength)
            element.SetAttributeValue("DockWidth", LengthConverter.ConvertToInvariantString(positionable.DockWidth));
        if (positionable.DockHeight != defaultLength)
            element.SetAttributeValue("DockHeight", LengthConverter.ConvertToInvariantString(positionable.DockHeight));
    }

    /// <summary>
    /// Reads one element and what it holds. Contents cancelled by the callback, and panes and
    /// groups left with nothing in them, are dropped (null).
    /// </summary>
    private ILayoutElement? ReadElement(XElement element, ILayoutElement? into = null)
    {
        ILayoutElement? model = into ?? element.Name.LocalName switch
        {
            "LayoutPanel" => new LayoutPanel(),
            "LayoutDocumentPaneGroup" => new LayoutDocumentPaneGroup(),
            "LayoutDocumentPane" => new LayoutDocumentPane(),
            "LayoutAnchorablePaneGroup" => new LayoutAnchorablePaneGroup(),
            "LayoutAnchorablePane" => new LayoutAnchorablePane(),
            "LayoutDocument" => new LayoutDocument(),
            "LayoutAnchorable" => new LayoutAnchorable(),
            _ => null,
        };

        switch (model)
        {
            case LayoutContent content:
                return ReadContent(element, content);
            case ILayoutContainer container:
                if (container is ILayoutOrientableGroup orientable
                    && Enum.TryParse<Orientation>((string?)element.Attribute("Orientation"), out var orientation))
                    orientable.Orientation = orientation;
                if (container is ILayoutPanelElement positionable)
                    ReadSizes(element, positionable);
                foreach (var childElement in element.Elements())
                {
                    if (ReadElement(childElement) is not { } child)
                        continue;
                    switch (container)
                    {
                        case LayoutPanel panel when child is ILayoutPanelElement panelElement:
                            panel.Children.Add(panelElement);
                            break;
                        case LayoutDocumentPaneGroup documentGroup when child is ILayoutDocumentPane documentPane:
                            documentGroup.Children.Add(documentPane);
                            break;
                        case LayoutDocumentPane pane when child is LayoutContent content:
                            pane.Children.Add(content);
                            break;
                        case LayoutAnchorablePaneGroup anchorableGroup when child is ILayoutAnchorablePane anchorablePane:
                            anchorableGroup.Children.Add(anchorablePane);
                            break;
                        case LayoutAnchorablePane pane when child is LayoutAnchorable anchorable:
                            pane.Children.Add(anchorable);
                            break;
                    }
                }
                if (int.TryParse((string?)element.Attribute("SelectedContentIndex"), out var selectedIndex))
                {
                    if (container is LayoutDocumentPane documentPane && selectedIndex < documentPane.ChildrenCount)
                        documentPane.SelectedContentIndex = selectedIndex;
                    if (container is LayoutAnchorablePane anchorablePane && selectedIndex < anchorablePane.ChildrenCount)
                        anchorablePane.SelectedContentIndex = selectedIndex;
                }
                // The root panel and document pane groups stay even when empty: new documents are
                // placed into them.
                if (into is null && container.ChildrenCount == 0 && container is not LayoutDocumentPaneGroup)
                    return null;
                return container;
            default:
                return null;
        }
    }

    private LayoutContent? ReadContent(XElement element, LayoutContent content)
    {
        content.ContentId = (string?)element.Attribute("ContentId");
        content.Title = (string?)element.Attribute("Title");
        if (content is LayoutAnchorable anchorable)
        {
            if (double.TryParse((string?)element.Attribute("AutoHideWidth"), NumberStyles.Float, CultureInfo.InvariantCulture, out var width))
                anchorable.AutoHideWidth = width;
            if (double.TryParse((string?)element.Attribute("AutoHideHeight"), NumberStyles.Float, CultureInfo.InvariantCulture, out var height))
                anchorable.AutoHideHeight = height;
            if (bool.TryParse((string?)element.Attribute("CanShowOnHover"), out var canShowOnHover))
                anchorable.CanShowOnHover = canShowOnHover;
        }

        // Content starts as null in this stub; AvalonDock starts it with the content that the
        // current layout shows under the same ContentId.
        var args = new LayoutSerializationCallbackEventArgs(content, null);
        LayoutSerializationCallback?.Invoke(this, args);
        if (args.Cancel)
            return null;
        content.Content = args.Content;
        return content;
    }

    private static void ReadSizes(XElement element, ILayoutPanelElement positionable)
    {
        if ((string?)element.Attribute("DockWidth") is { } width)
            positionable.DockWidth = (GridLength)LengthConverter.ConvertFromInvariantString(width)!;
        if ((string?)element.Attribute("DockHeight") is { } height)
            positionable.DockHeight = (GridLength)LengthConverter.ConvertFromInvariantString(height)!;
    }
}
