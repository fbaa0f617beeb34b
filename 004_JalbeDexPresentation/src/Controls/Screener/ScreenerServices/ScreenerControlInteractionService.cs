/*
 * Copies whether the pointer is over the screener control into the adapter's IsMouseOver flag,
 * setting it on enter and clearing it on leave.
 */
using JalbeDex.Presentation.Controls.Screener.ScreenerBase;

namespace JalbeDex.Presentation.Controls.Screener.ScreenerServices;

public class ScreenerControlInteractionService
{
    private readonly WpfScreenerControl _parent;
    private readonly ScreenerAdapter _adapter;

    public ScreenerControlInteractionService(WpfScreenerControl parent, ScreenerAdapter adapter)
    {
        _parent = parent;
        _adapter = adapter;
    }

    public void OnMouseEnter() => _adapter.IsMouseOver = true;
    public void OnMouseLeave() => _adapter.IsMouseOver = false;
}
