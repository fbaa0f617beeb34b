/*
 * Order statuses in one shared enum, grouped by blank lines: Created, then Active and
 * PartiallyFilled, then Filled through Failed, then further states.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Trade;

public enum CommonOrderStatus
{
    Created,

    Active,
    PartiallyFilled,

    Filled,
    Cancelled,
    Rejected,
    Liquidation,
    ExpiredInMatch,
    Failed,

    Pause,
    Untriggered,
    Triggered,
    Deactivated,
    Match,
    Done,
    Closed,
    Expired,
    Finished,
    Inactive,
    Invalid,
    PartiallyCanceled
}
