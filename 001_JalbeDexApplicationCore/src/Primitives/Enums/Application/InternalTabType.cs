/*
 * Separates document tabs from tool tabs; an unset value reads as Document.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Application
{
    public enum InternalTabType
    {
        Document,
        Tool
    }
}
