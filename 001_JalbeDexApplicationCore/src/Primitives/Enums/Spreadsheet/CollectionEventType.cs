/*
 * How a collection entry changed: it was added, removed or modified.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Spreadsheet;

public enum CollectionEventType
{
    Added,
    Removed,
    Modified,
}
