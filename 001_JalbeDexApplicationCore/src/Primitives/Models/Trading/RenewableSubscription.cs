/*
 * Pairs a live socket update subscription with an optional listen key.
 */
using CryptoExchange.Net.Objects.Sockets;

namespace JalbeDex.ApplicationCore.Primitives.Models.Trading;

public record RenewableSubscription(UpdateSubscription UpdateSubscription,string? ListenKey = null);
