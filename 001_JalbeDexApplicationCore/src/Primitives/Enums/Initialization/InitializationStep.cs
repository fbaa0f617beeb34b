/*
 * Startup stages in declaration order, Foundation 0 to Finished 8; later steps compare greater.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Initialization;

public enum InitializationStep
{
    Foundation,
    Windows,
    Services,
    Other,
    BuildingCache,
    CheckingInternetAvailability,
    SettingUpTradingConfiguration,
    Complete,
    Finished
}
