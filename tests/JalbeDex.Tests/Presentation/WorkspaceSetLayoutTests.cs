using System.Xml.Linq;
using JalbeDex.ApplicationCore.Primitives.Enums.Application;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.Presentation.SystemSpecific;
using Xunit;

namespace JalbeDex.Tests.Presentation;

public class WorkspaceSetLayoutTests
{
    // Sets as a workspace tab creates them with the default chart position (two order books and a chart; one of each; the
    // chart last) get every document placed in the layout built for the new workspace, the chart as the half-height pane below.
    [Fact]
    public void PrebuiltLayoutPlacesEveryDocumentOfTheSets()
    {
        List<Guid> orderBooksAndChart = [Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid()];
        List<Guid> orderBookAndChart = [Guid.NewGuid(), Guid.NewGuid()];

        string xml = LayoutXmlBuilder.BuildColumnsLayoutXml(
            [
                new InstrumentsLayoutSet(ControlsLayoutType.PreferOrderBook, orderBooksAndChart),
                new InstrumentsLayoutSet(ControlsLayoutType.PreferChart, orderBookAndChart)
            ],
            includeChart: true);

        XElement[] documents = XDocument.Parse(xml).Descendants("LayoutDocument").ToArray();
        Assert.Equal(orderBooksAndChart.Concat(orderBookAndChart).Select(g => g.ToString()), documents.Select(d => (string)d.Attribute("ContentId")!));
        Assert.Equal("0.5*", (string?)documents[2].Parent!.Attribute("DockHeight"));
        Assert.Equal("0.5*", (string?)documents[4].Parent!.Attribute("DockHeight"));
    }
}
