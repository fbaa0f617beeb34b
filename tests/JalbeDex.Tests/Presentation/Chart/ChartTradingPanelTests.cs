using System.Runtime.CompilerServices;
using JalbeDex.Presentation.ViewModels.Main;
using Xunit;

namespace JalbeDex.Tests.Presentation.Chart;

public class ChartTradingPanelTests
{
    /// <summary>
    /// The size box takes a comma as the decimal mark, as the price boxes do: "1,5" is 1.5, not 15.
    /// </summary>
    [Theory]
    [InlineData("1,5", 1.5)]
    [InlineData("1.5", 1.5)]
    [InlineData("2", 2)]
    public void Typed_size_takes_a_comma_as_the_decimal_mark(string typed, double expected)
    {
        // The constructor needs the chart and trade services; the size box needs neither.
        var panel = (ChartTradingPanelViewModel)RuntimeHelpers.GetUninitializedObject(typeof(ChartTradingPanelViewModel));

        panel.SizeDisplay = typed;

        Assert.Equal((decimal)expected, panel.Size);
    }
}
