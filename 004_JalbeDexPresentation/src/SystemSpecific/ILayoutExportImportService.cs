namespace JalbeDex.Presentation.SystemSpecific;

/// <summary>
/// Writes the workspace layout (windows, tabs and docking) to a file and restores it from one.
/// </summary>
public interface ILayoutExportImportService
{
    Task ExportLayoutAsync(string filePath);

    Task ImportLayoutAsync(string filePath);
}
