/*
 * Fourteen notification kinds valued 0–13; None, at 0, is the type's default value.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Notification;

public enum NotificationType
{
    None,
    Information,
    Success,
    Warning,
    Error,
    Notification,
    Screener,
    Signal,
    Alert,
    Speach,
    HalProtocol,
    DcPosition,
    DcTrigger,
    DcNewsTrigger
}
