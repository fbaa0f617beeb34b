namespace JalbeDex.ApplicationCore.Primitives.Responses.TigerX.DTO;

public enum AlgoOrderState
{
    /// <summary>
    /// The order of members sets their numeric values.
    /// </summary>
    PENDING_NEW,
    NEW,
    PROCESSING,
    PENDING_CANCEL,
    CANCELLED,
    COMPLETED,
    FAILED
}
