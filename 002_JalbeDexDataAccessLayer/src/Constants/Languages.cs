namespace JalbeDex.DataAccessLayer;

/// <summary>
/// Notification texts of the data access layer, grouped by the path of the service that shows them.
/// </summary>
public static partial class Languages
{
    public static class Localization
    {
        public static class Common
        {
            public static class DataAccessLayer
            {
                public static class Services
                {
                    public static class CryptoServices
                    {
                        public static string ExchangeAvailability => "availability";
                        public static string UnavailabilityNotificationMessage => "The exchange could not be reached and is marked unavailable.";
                    }
                }
            }
        }
    }
}
