/*
 * Immutable value record for one open order: market, order and client indexes, price, base and
 * filled amounts, side, flags, trigger price and timestamp.
 */
namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Lighter;
public sealed record LighterActiveOrder(
	int MarketIndex,
	long OrderIndex,
	long ClientOrderIndex,
	decimal Price,
	decimal BaseAmount,
	decimal FilledBaseAmount,
	bool IsAsk,
	byte OrderType,
	byte TimeInForce,
	bool ReduceOnly,
	decimal TriggerPrice,
	long Timestamp);
