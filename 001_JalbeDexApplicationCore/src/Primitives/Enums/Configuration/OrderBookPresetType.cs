/*
 * Two preset kinds with implicit values: Default is 0 and Custom is 1.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Configuration;

public enum OrderBookPresetType
{
    Default,
    Custom
}
