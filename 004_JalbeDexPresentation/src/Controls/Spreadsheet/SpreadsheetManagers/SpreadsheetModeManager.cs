/*
 * Switches what a spreadsheet control's default-mode container shows. The container is emptied
 * first, so any mode other than Default leaves it blank. For Default, the plot is put back and
 * wired to the renderers manager's drag handler, row selector, renderer and resize invalidation.
 * The handler and selector then receive their owner and plot.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Spreadsheet;
using JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetBase;

namespace JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetManagers;

public class SpreadsheetModeManager(
    BaseWpfSpreadsheetControl parent,
    SpreadsheetAdapter adapter,
    SpreadsheetRenderersManager spreadsheetRenderersManager)
{
    private readonly BaseWpfSpreadsheetControl _parent = parent;
    private readonly SpreadsheetAdapter _adapter = adapter;
    private readonly SpreadsheetRenderersManager _spreadsheetRenderersManager = spreadsheetRenderersManager;

    public void ChangeMode(SpreadsheetMode mode)
    {
        _parent.DefaultModeContainer.Child = null;

        var isSpreadsheetMode = mode is SpreadsheetMode.Default;
        if (isSpreadsheetMode)
        {
            _parent.DefaultModeContainer.Child = _parent.SpreadsheetWpfPlot;

            _parent.SpreadsheetWpfPlot.BaseSpreadsheetInteraction.InsertPlotHandler(_spreadsheetRenderersManager.SpreadsheetDraggablePlotHandler);
            _parent.SpreadsheetWpfPlot.BaseSpreadsheetInteraction.InsertRowSelector(_spreadsheetRenderersManager.BaseSpreadsheetRowSelector);
            // Replaces the plot's plottables with the single spreadsheet renderer.
            _parent.SpreadsheetWpfPlot.UpdatePlottables([_spreadsheetRenderersManager.SpreadsheetRenderer]);
            _parent.SpreadsheetWpfPlot.RenderSizeChangedReaction = _spreadsheetRenderersManager.SpreadsheetRendererPack.Invalidate;

            _spreadsheetRenderersManager.SpreadsheetDraggablePlotHandler.InjectOwner(_parent);
            _spreadsheetRenderersManager.BaseSpreadsheetRowSelector.InjectPlot(_parent.SpreadsheetWpfPlot);
        }
    }
}
