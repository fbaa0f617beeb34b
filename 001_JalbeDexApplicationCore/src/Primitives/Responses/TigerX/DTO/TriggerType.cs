namespace JalbeDex.ApplicationCore.Primitives.Responses.TigerX.DTO;

public enum TriggerType
{
    /// <summary>
    /// This sets which price triggers the order.
    /// </summary>
    LAST_PRICE,
    MARK_PRICE
}
