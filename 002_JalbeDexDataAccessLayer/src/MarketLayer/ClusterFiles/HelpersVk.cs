namespace JalbeDex.ApplicationCore.Helpers;

/// <summary>
/// Hidden string table the cluster file reader reads as JalbeDex.ApplicationCore.Helpers.vk.X(). Its text is not in the first
/// commit: each member is declared with no text.
/// </summary>
internal static class vk
{
    public static string 겒걺() => string.Empty;
    public static string 겒걦() => string.Empty;
}
