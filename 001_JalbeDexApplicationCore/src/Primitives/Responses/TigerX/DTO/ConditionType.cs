using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Responses.TigerX.DTO;

//	REQUIRED	CONDITIONAL/OCO: CONDITIONAL; Trading Strategy: TPSL
//                                              ATTACHED_TPSL
//  ATTACHED_TPSL: Must add extend_order if used

//  Status rules:
//  CONDITIONAL:  Push can be received with status PENDING_NEW, NEW, PROCESSING, FAILED, CANCELLED.
//  OCO:Push can be received with status PENDING_NEW, NEW, PROCESSING, COMPLETED, FAILED, CANCELLED.
//  attachTPSL: Push can be received with status PENDING_NEW, NEW, COMPLETED, FAILED, CANCELLED.
//  PENDING_NEW: Order created but not yet processed.
//  NEW: Order is working and not yet executed.
//  PROCESSING: Order is being executed.
//  COMPLETED: Order has been fully executed.
//  FAILED: Order failed to execute. Reason in rejectInfo.
//  CANCELLED: Order has been cancelled; see cancelSource if provided.

public enum ConditionType
{
    /// <summary>
    /// The status lists above say which push states each condition type can receive.
    /// </summary>
    [JsonStringEnumMemberName("CONDITIONAL")]
    Conditional,
    [JsonStringEnumMemberName("OCO")]
    Oco,
    [JsonStringEnumMemberName("ENTIRE_CLOSE_POSITION")]
    EntireClosePosition, // тип условного ордера на полное закрытие
    [JsonStringEnumMemberName("PARTIAL_CLOSE_POSITION")]
    PartialClosePosition // тип условного ордера на частичное закрытие
}
