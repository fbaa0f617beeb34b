/*
 * Immutable records hold a sent transaction's hash with its raw JSON, and an account snapshot that
 * groups asset balances and positions under one account index and nonce.
 */
using System.Collections.Generic;
using System.Net.Http;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Lighter;

/// <summary>
/// Derives from HttpRequestException, so any handler catching that type also catches this one.
/// </summary>
public sealed class LighterRateLimitException(string message) : HttpRequestException(message);

public sealed record LighterSendTxResult(string TxHash, string RawJson);

public sealed record LighterAccountAsset(short AssetIndex, string Symbol, decimal WalletBalance, decimal AvailableBalance, decimal UnrealizedPnl);

public sealed record LighterAccountPosition(int MarketIndex, string Symbol, decimal Quantity, decimal AvgEntryPrice, decimal LiquidationPrice, decimal UnrealizedPnl, decimal MarginValue, int Leverage, bool IsIsolated);

public sealed record LighterAccountSnapshot(long AccountIndex, long Nonce, IReadOnlyList<LighterAccountAsset> Assets, IReadOnlyList<LighterAccountPosition> Positions);
