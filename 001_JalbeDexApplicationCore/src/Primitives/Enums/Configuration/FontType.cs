/*
 * Chooses between the default font and a Windows font family; Default is value 0.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Configuration
{
    public enum FontType
    {
        Default,
        WindowsFontFamily
    }
}
