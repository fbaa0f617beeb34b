/*
 * Declares a routed UI command, owned by ApplicationCommands, for opening the application
 * configuration.
 */
using System.Windows.Input;


namespace JalbeDex.Presentation.Windows.Commands;
public static class ApplicationCommands
{
    public static readonly RoutedUICommand OpenApplicationConfigurationCommand = new("Open Application Configuration", nameof(OpenApplicationConfigurationCommand), typeof(ApplicationCommands));
}
