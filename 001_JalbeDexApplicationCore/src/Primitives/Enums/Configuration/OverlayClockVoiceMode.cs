/*
 * Three modes with pinned values: Tts 0, Custom 1, Windows 2.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Configuration;

public enum OverlayClockVoiceMode
{
    Tts = 0,

    Custom = 1,

    Windows = 2,
}
