/*
 * Two window modes; Windowed is 0 and is therefore the default.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Configuration;

public enum WindowDisplayMode
{
    Windowed,
    Fullscreen
}
