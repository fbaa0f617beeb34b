/*
 * Formats the span between two DateTime values as localized text. The coarsest unit depends on the
 * span: minutes under an hour, hours and minutes under a day, days with hours and minutes under 30
 * days, otherwise days alone.
 */
namespace JalbeDex.Presentation.Controls.Chart.Extensions;

public static class DateTimeExtensions
{
    public static string GetDateText(this DateTime minValue, DateTime maxValue)
    {
        // The first argument minus the second, so an earlier first argument gives a negative span.
        // For example, 10:00 and 12:30 give -2:30, shown as "-2 hour 30 min". Only the leading
        // unit keeps its sign.
        var delta = minValue - maxValue;
        if (Math.Abs(delta.TotalHours) < 1)
        {
            return $"{delta.Minutes} {Localization.SharedResources.SharedResource.ContextDataChartDateTimeExtensionsMin}";
        }

        if (Math.Abs(delta.TotalDays) < 1)
        {
            return $"{delta.Hours} {Localization.SharedResources.SharedResource.ContextDataChartDateTimeExtensionsHour} {Math.Abs(delta.Minutes)} {Localization.SharedResources.SharedResource.ContextDataChartDateTimeExtensionsMin}";
        }

        if (Math.Abs(delta.TotalDays) < 30)
        {
            return $"{delta.Days} {Localization.SharedResources.SharedResource.ContextDataChartDateTimeExtensionsDay} {Math.Abs(delta.Hours)} {Localization.SharedResources.SharedResource.ContextDataChartDateTimeExtensionsHour} {Math.Abs(delta.Minutes)} {Localization.SharedResources.SharedResource.ContextDataChartDateTimeExtensionsMin}";
        }

        return $"{delta.Days} {Localization.SharedResources.SharedResource.ContextDataChartDateTimeExtensionsDays}";
    }
}
