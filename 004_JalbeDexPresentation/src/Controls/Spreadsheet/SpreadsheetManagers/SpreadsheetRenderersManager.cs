/*
 * Abstract provider of the renderer, drag handler, row selector and renderer pack that
 * SpreadsheetModeManager attaches to the plot in Default mode, plus an Invalidate hook implemented
 * by subclasses.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Spreadsheet;
using JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetBase;
using JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetServices;
using ScottPlot;

namespace JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetManagers;

public abstract class SpreadsheetRenderersManager
{
    public abstract IPlottable SpreadsheetRenderer { get; }

    public abstract SpreadsheetDraggablePlotHandler SpreadsheetDraggablePlotHandler { get; }

    public abstract BaseSpreadsheetRowSelector BaseSpreadsheetRowSelector { get; }
    
    public abstract SpreadsheetPlot.SpreadsheetRendererPack SpreadsheetRendererPack { get; }
    
    public abstract void Invalidate();
}
