/*
 * Ten themes valued 0–9; default(ThemeType) is Custom, at 0.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Configuration;

public enum ThemeType
{
    Custom,
    Dark,
    Navy,
    Light,
    Creamy,
    Grayscale,
    HighContrast,
    NeonAbyss,
    Fjord,
    Limestone
}
