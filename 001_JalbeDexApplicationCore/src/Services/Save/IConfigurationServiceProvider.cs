/*
 * Persists the aggregate configuration. Save and Load take no path, while Export and Import use a
 * given file path. Load also reports through out parameters whether migration is needed and which
 * areas need it.
 */
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using System.Collections.Generic;

namespace JalbeDex.ApplicationCore.Services.Save;

public interface IConfigurationServiceProvider
{
    void Save(AggregateConfigurationDTO dto);
    AggregateConfigurationDTO Load(out bool shouldMigrate, out HashSet<SavableConfigurationType> areasToMigrate);
    void Export(AggregateConfigurationDTO dto, string filePath);
    AggregateConfigurationDTO Import(string filePath);
    string GetApplicationVersion();
}
