/*
 * Three levels, and Disabled, at 0, is the type's default.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Configuration;

public enum SessionStatusMode
{
    Disabled,
    NumbersOnly,
    Full
}
