using System.Runtime.CompilerServices;
using JalbeDex.Presentation.ViewModels.Main;
using Xunit;

namespace JalbeDex.Tests.Presentation.Chart;

public class ChartTradingPanelTests
{
    /// <summary>
    /// The size box takes a comma as the decimal mark, as the price boxes do: "1,5" is 1.5, not 15.
    /// </summary>
    [Fact]
    public void Typed_size_takes_a_comma_as_the_decimal_mark()
    {
        // The constructor needs the chart and trade services; the size box needs neither.
        var panel = (ChartTradingPanelViewModel)RuntimeHelpers.GetUninitializedObject(typeof(ChartTradingPanelViewModel));

        panel.SizeDisplay = "1,5";

        Assert.Equal(1.5m, panel.Size);
    }
}
