/*
 * Screener density size classes, from small through medium to huge.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Screener
{
    public enum DensitySizeType
    {
        Small,
        Medium,
        Huge
    }
}
