/*
 * Bundles a configuration and a local configuration into one object, and both start as new
 * non-null instances.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects;

public class AggregateConfigurationDTO
{
    public ConfigurationDTO      Configuration      { get; set; } = new ConfigurationDTO();
    public LocalConfigurationDTO LocalConfiguration { get; set; } = new LocalConfigurationDTO();
}
