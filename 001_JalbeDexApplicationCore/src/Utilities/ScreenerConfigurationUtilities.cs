/*
 * Clamps a kline count into the range 10 to 1000. For example, 5 becomes 10 and 2000 becomes 1000.
 */
namespace JalbeDex.ApplicationCore.Utilities;

public class ScreenerConfigurationUtilities
{
    public static int GetValidKlinesLimit(int value) => value < 10 ? 10 : value > 1000 ? 1000 : value;
}
