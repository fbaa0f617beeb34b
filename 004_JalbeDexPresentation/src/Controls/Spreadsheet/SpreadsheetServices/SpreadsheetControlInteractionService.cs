/*
 * Turns the host control's mouse enter and leave events into the shared adapter's IsMouseOver
 * flag, true on enter and false on leave.
 */
using JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetBase;

namespace JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetServices;

public class SpreadsheetControlInteractionService
{
    private readonly BaseWpfSpreadsheetControl _parent;
    private readonly SpreadsheetAdapter _adapter;

    public SpreadsheetControlInteractionService(BaseWpfSpreadsheetControl parent, SpreadsheetAdapter adapter)
    {
        _parent = parent;

        _adapter = adapter;
    }

    public void OnMouseEnter()
    {
        _adapter.IsMouseOver = true;
    }

    public void OnMouseLeave()
    {
        _adapter.IsMouseOver = false;
    }
}
