/*
 * Wraps an optional delegate that opens a socket subscription from a client and a TAction value.
 */
using System;
using System.Threading.Tasks;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Sockets;

namespace JalbeDex.ApplicationCore.Primitives.Records;

public sealed record class SubscriptionSpec<TSocketClient, TAction>(
    Func<TSocketClient, TAction, Task<CallResult<UpdateSubscription>>>? Call = null
);
