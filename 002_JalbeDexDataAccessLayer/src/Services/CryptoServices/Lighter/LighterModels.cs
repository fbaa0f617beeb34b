/*
 * Immutable records with value equality that hold market data: market descriptors, candles, and
 * order book updates whose bid and ask sides are lists of price-and-size levels.
 */
using System.Collections.Generic;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Lighter;

public sealed record LighterMarketDescriptor(
	int MarketId,
	string MarketType,
	string BaseAsset,
	string QuoteAsset,
	string Status,
	decimal MinBaseAmount,
	decimal MinQuoteAmount,
	int SupportedSizeDecimals,
	int SupportedPriceDecimals,
	decimal ContractMultiplier,
	decimal LastTradePrice,
	decimal DailyBaseVolume,
	decimal DailyPriceChange);

public sealed record LighterCandle(
	long TimestampUnix,
	decimal Open,
	decimal High,
	decimal Low,
	decimal Close,
	decimal Volume);

public sealed record LighterOrderBookLevel(decimal Price, decimal Size);

/// <summary>
/// Bids and Asks are typed as read-only lists, so code holding this record cannot add or remove
/// levels through it.
/// </summary>
public sealed record LighterOrderBookUpdate(
	int MarketId,
	long Nonce,
	long BeginNonce,
	long TimestampUnixMs,
	IReadOnlyList<LighterOrderBookLevel> Bids,
	IReadOnlyList<LighterOrderBookLevel> Asks);
