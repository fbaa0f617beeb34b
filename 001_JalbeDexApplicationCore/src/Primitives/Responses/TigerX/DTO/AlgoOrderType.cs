namespace JalbeDex.ApplicationCore.Primitives.Responses.TigerX.DTO;

public enum AlgoOrderType
{
    /// <summary>
    /// ATTACHED_TPSL must add extend_order, as stated in ConditionType.
    /// </summary>
    TPSL,
    ATTACHED_TPSL
}
