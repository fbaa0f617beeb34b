namespace JalbeDex.ApplicationCore.Primitives.Responses.TigerX.DTO;

public enum OrderSide
{
    BUY,
    SELL
}
