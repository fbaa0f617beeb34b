/*
 * Abstract base for services that keep a spreadsheet control in step with outside changes.
 * Subclasses implement the reset, DPI, theme, font and adapter property-change reactions, with the
 * parent control and adapter given at construction.
 */
using System.ComponentModel;
using System.Windows;
using JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetServices;

namespace JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetBase;

public abstract class BaseSpreadsheetRefreshService(BaseWpfSpreadsheetControl parent, SpreadsheetAdapter adapter)
{
    protected readonly BaseWpfSpreadsheetControl ParentControl = parent;
    protected readonly SpreadsheetAdapter Adapter = adapter;

    public abstract void Reset();
    public abstract void ApplyDpiChanged(DpiScale dpiScale);
    public abstract void ApplyThemeChanges();
    public abstract void ApplyFontChanges();
    public abstract void ApplyAdapterPropertyChanged(PropertyChangedEventArgs e);
}
