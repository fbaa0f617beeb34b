/*
 * Required init-only description of an exchange lock; LockedExchange must be given explicitly even
 * when null.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;

namespace JalbeDex.ApplicationCore.Primitives.Models.Chart;

public class LockedExchangeModel
{
	public required CommonExchangeType? LockedExchange { get; init; }
	public required string Name { get; init; }
	public required bool IsLocked { get; init; }
}
