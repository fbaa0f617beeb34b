/*
 * Carries the time zone before and after a change, for TimeZoneChanged.
 */
using System;
namespace JalbeDex.ApplicationCore.Configurations.TimeZone
{
    public record TimeZoneChangedParams(TimeZoneInfo PreviousTimeZone, TimeZoneInfo NewTimeZone)
    {
    }
}
