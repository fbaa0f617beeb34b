/*
 * Describes one REST call for a given client type as three optional delegates. The delegates run
 * the call with a cancellation token, decide whether its result counts as success, and turn a
 * result into a failure message. All three default to null, so a spec can be built with only the
 * parts it needs.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Aster.Net.Clients;
using Bitget.Net.Clients;
using Binance.Net.Clients;
using BingX.Net.Clients;
using BitMart.Net.Clients;
using BloFin.Net.Clients;
using Bybit.Net.Clients;
using Coinbase.Net.Clients;
using CryptoCom.Net.Clients;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Sockets;
using GateIo.Net.Clients;
using HTX.Net.Clients;
using HyperLiquid.Net.Clients;
using Kraken.Net.Clients;
using Kucoin.Net.Clients;
using Mexc.Net.Clients;
using OKX.Net.Clients;
using JalbeDex.ApplicationCore.Primitives.Records;
using Upbit.Net.Clients;

#pragma warning disable CA1716 // Присваивание ключевого слова, зарезервированного в языке
namespace JalbeDex.ApplicationCore.Primitives.Records;

public sealed record class RetryCallSpec<TRestClient, TResult>(
    Func<TRestClient, CancellationToken, Task<TResult>>? Call = null,
    Func<TResult, bool>? IsSuccess = null,
    Func<TResult, string>? FailureReason = null
)
    : IEquatable<RetryCallSpec<TRestClient, TResult>>
{
    /// <summary>
    /// These explicit init properties take the place of the ones the record would generate and
    /// start from the positional arguments. That lets an instance be copied with a with-expression
    /// that swaps one delegate.
    /// </summary>
    public Func<TRestClient, CancellationToken, Task<TResult>>? Call { get; init; } = Call;

    public Func<TResult, bool>? IsSuccess { get; init; } = IsSuccess;

    public Func<TResult, string>? FailureReason { get; init; } = FailureReason;
}
