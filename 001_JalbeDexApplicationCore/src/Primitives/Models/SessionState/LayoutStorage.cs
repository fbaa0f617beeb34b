/*
 * Holds a list of layouts, empty until entries are added.
 */
namespace JalbeDex.ApplicationCore.Primitives.Models.SessionState;

public class LayoutStorage
{
    public List<LayoutData> Layouts { get; set; } = [];
}
