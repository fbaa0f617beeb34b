/*
 * Business kinds as bare upper-case members, with no JSON name attributes.
 */
namespace JalbeDex.ApplicationCore.Primitives.Responses.TigerX.DTO;

public enum BusinessType
    {
        SPOT,
        PERP,
        MARGIN,
        UNI
    }
