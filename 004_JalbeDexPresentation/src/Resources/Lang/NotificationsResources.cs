namespace JalbeDex.ApplicationCore.Resources.Lang;

/// <summary>
/// Texts of the chart's notifications (undo/redo and clearing of order and position history).
/// </summary>
public static class NotificationsResources
{
    public static string Information => "Information";
    public static string Warning => "Warning";
    public static string Results => "Results";
    public static string ActionCannotBeUndone => "There is no action to undo";
    public static string ActionCannotBeApplied => "There is no action to redo";
    public static string OrdersPlottablesWereCleared => "Orders history of ";
    public static string PositionsWereCleared => "Positions history of ";
    public static string WasCleared => " was cleared";
}
