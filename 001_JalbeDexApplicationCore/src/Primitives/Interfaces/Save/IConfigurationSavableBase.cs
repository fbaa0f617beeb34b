/*
 * Base for savable settings areas: each reports its SavableConfigurationType and raises
 * ConfigurationAreaChanged carrying that type, alongside InitConfigurationAreaChanged.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using System;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Save;

public interface IConfigurationSavableBase
{
    SavableConfigurationType ConfigurationAreaType { get; }
    event EventHandler<SavableConfigurationType>? ConfigurationAreaChanged;
    void InitConfigurationAreaChanged();
}
