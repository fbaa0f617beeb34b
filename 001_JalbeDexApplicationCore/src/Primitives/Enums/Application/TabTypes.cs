/*
 * Has a single member, Workspace, which is therefore also the default value.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Application
{
    public enum TabTypes
    {
        Workspace
    }
}
