/*
 * Lists nine colour themes, from Dark = 0, the default, to Limestone = 8.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Configuration
{
    public enum ApplicationThemeType
    {
        Dark,
        Light,
        Navy,
        Creamy,
        Grayscale,
        HighContrast,
        NeonAbyss,
        Fjord,
        Limestone
    }
}
