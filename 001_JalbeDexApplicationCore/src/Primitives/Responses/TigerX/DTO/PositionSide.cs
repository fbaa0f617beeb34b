namespace JalbeDex.ApplicationCore.Primitives.Responses.TigerX.DTO;

public enum PositionSide
{
    /// <summary>
    /// NONE comes first, so it is the default value.
    /// </summary>
    NONE,
    LONG,
    SHORT,
    NET
}
