/*
 * Five clock events valued 0–4; OptionType's per-event keys follow this order.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Configuration;

public enum OverlayClockEventType
{
    HourTransition,

    FiveMinTransition,

    FourHourTransition,

    FiveMinBeforeFunding,

    FifteenMinBeforeFunding,
}
