namespace JalbeDex.DataAccessLayer;

// Log templates of the system services.

public static class ServiceLogs
{
    public const string DrawingDataService_RemoveAllLevels_Failed_to_stop_densities_in_cerberus_Error___0 = "Failed to stop densities in cerberus for {ExchangeType} {MarketType} {Symbol}: {Error}";
}
