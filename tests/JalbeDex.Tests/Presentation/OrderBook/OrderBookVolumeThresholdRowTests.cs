using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Volume;
using JalbeDex.Presentation.ViewModels.Configuration.OrderBook;
using Xunit;

namespace JalbeDex.Tests.Presentation.OrderBook;

public class OrderBookVolumeThresholdRowTests
{
    [Fact]
    public void Preset_row_mode_toggle_cycles_and_stores_no_copy_of_the_inherited_mode()
    {
        const OrderBookVolumeThresholdField field = OrderBookVolumeThresholdField.FillLimit;
        var global = new OrderBookVolumeSettings();
        var market = new OrderBookVolumeSettings();
        var preset = new OrderBookVolumeSettings();
        // Only the market sets a mode; the preset inherits Dollar and shows "$".
        market.Get(field).InputMode = OrderBookVolumeInputMode.Dollar;
        using var row = OrderBookVolumeThresholdRowViewModel.CreatePreset(field, preset, market, global);
        Assert.Equal("$", row.ModeToggleText);

        // Toggling writes to the preset, never to the market, cycling Dollar → Lot → PercentOfBase
        // → back.
        row.ToggleModeCommand.Execute(null);
        Assert.Equal(OrderBookVolumeInputMode.Lot, preset.Get(field).InputMode);
        Assert.Equal("Lot", row.ModeToggleText);

        row.ToggleModeCommand.Execute(null);
        Assert.Equal(OrderBookVolumeInputMode.PercentOfBase, preset.Get(field).InputMode);
        Assert.Equal("%", row.ModeToggleText);

        // Back at the market's own mode: the preset follows the market again instead of pinning it.
        row.ToggleModeCommand.Execute(null);
        // Null means inherit; storing Dollar here would pin the preset even if the market's mode
        // later changed.
        Assert.Null(preset.Get(field).InputMode);
        Assert.Equal("$", row.ModeToggleText);
    }
}
