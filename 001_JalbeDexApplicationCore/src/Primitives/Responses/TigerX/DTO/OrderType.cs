namespace JalbeDex.ApplicationCore.Primitives.Responses.TigerX.DTO;

public enum OrderType
{
    LIMIT,
    MARKET
}
