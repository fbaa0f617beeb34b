/*
 * Raises ForceConfigurationAreaChanged with an area type, and stands apart from
 * IConfigurationSavableBase.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using System;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Save;

public interface IForceConfigurationSavable
{
    event EventHandler<SavableConfigurationType>? ForceConfigurationAreaChanged;
}
