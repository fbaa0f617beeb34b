/*
 * Pairs a layout key, empty by default, with its layout XML.
 */
namespace JalbeDex.ApplicationCore.Primitives.Models.SessionState;

public class LayoutData
{
    public Guid Key { get; set; } = Guid.Empty;
    public string LayoutXml { get; set; }
}
