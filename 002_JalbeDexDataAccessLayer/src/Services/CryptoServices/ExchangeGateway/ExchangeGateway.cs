using CryptoExchange.Net.Interfaces.Clients;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Options;
using CryptoExchange.Net.Objects.Sockets;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Proxy;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeGateway;

/// <summary>
/// Default <see cref="IExchangeGateway{TRestClient, TSocketClient}"/>: owns the REST and
/// socket clients, exposes the resilience logic from
/// <see cref="ExchangeResilienceBase"/>, and re-creates its owned clients after
/// <see cref="RefreshClients"/>.
/// </summary>
public class ExchangeGateway<TRestClient, TSocketClient> : ExchangeResilienceBase,
	IExchangeGateway<TRestClient, TSocketClient>,
	IProxyRecreatable
	where TRestClient : class, IRestClient, IDisposable
	where TSocketClient : class, ISocketClient, IDisposable
{
	/// <summary>
	/// Guards every write of rest and socket so a refresh and a lazy rebuild cannot interleave.
	/// </summary>
	private readonly object sync = new();
	private readonly ConnectionsConfigurationService connections;
	private readonly CommonExchangeType exchangeType;
	private readonly Func<TRestClient> createRest;
	private readonly Func<TSocketClient> createSocket;
	private readonly Func<ProxyMode, bool> proxyModeAllowed;

	private TRestClient? rest;
	private TSocketClient? socket;

	public ExchangeGateway(
		ConnectionsConfigurationService connections,
		CommonExchangeType exchangeType,
		Func<TRestClient> createRest,
		Func<TSocketClient> createSocket,
		Func<ProxyMode, bool>? proxyModeAllowed = null)
	{
		this.connections = connections;
		this.exchangeType = exchangeType;
		this.createRest = createRest;
		this.createSocket = createSocket;
		// Without a predicate, only Cloudflare proxy mode is treated as allowed.
		this.proxyModeAllowed = proxyModeAllowed ?? (m => m == ProxyMode.Cloudflare);
	}

	/// <summary>
	/// Disposes both owned clients so the next access builds them anew through the factories.
	/// </summary>
	public void RefreshClients()
	{
		lock (sync)
		{
			// Clients are disposed under the lock, but a caller that already read the old instance
			// through the fast path may still be using it.
			rest?.Dispose();
			rest = null;
			socket?.Dispose();
			socket = null;
		}
	}

	/// <summary>
	/// Lazy REST client accessor. First read after construction (or first read after
	/// <see cref="RefreshClients"/>) builds the client through the embedded factory; later
	/// reads return the cached instance without going through the factory again.
	/// </summary>
	public TRestClient Rest =>
		// Fast-path read outside the lock - the field is read once and either returned (cache hit)
		// or replaced under the lock (cache miss). The lock only serialises rebuild attempts.
		rest ?? CreateRest();

	private TRestClient CreateRest()
	{
		lock (sync)
		{
			// Another thread may have built the client while this one waited for the lock;
			// returning it avoids creating and leaking a second instance.
			if (rest is not null)
			{
				return rest;
			}

			rest?.Dispose();
			// If the factory throws, the field stays null and the next access tries again.
			rest = createRest();
			return rest;
		}
	}

	/// <summary>
	/// Lazy socket client accessor - mirrors <see cref="Rest"/>.
	/// </summary>
	public TSocketClient Socket
	{
		get
		{
			// The field is read once into a local so a concurrent refresh cannot null it between
			// the check and the return.
			TSocketClient? snapshot = socket;
			if (snapshot is not null)
			{
				return snapshot;
			}

			lock (sync)
			{
				if (socket is not null)
				{
					return socket;
				}

				socket?.Dispose();
				socket = createSocket();
				return socket;
			}
		}
	}

	/// <summary>
	/// Returns the active proxy as host:port, or the no-proxy marker, read from the REST
	/// client's options.
	/// </summary>
	private string DescribeProxy()
	{
		// Reading Rest here builds the REST client if it was not built yet.
		ApiProxy? proxy = Rest.ClientOptions.Proxy;
		return proxy is null
			? CommonExchangeProxyFailureReasons.NoProxy
			: $"{proxy.Host}:{proxy.Port}";
	}

	/// <summary>
	/// Runs <paramref name="call"/> with retries through the base helper, prefixing log entries
	/// with the exchange and the active proxy.
	/// </summary>
	public Task<T> CallWithRetryAsync<T>(
		Func<TRestClient, CancellationToken, Task<T>> call,
		CancellationToken ct,
		Action<string, Exception?>? log = null,
		Func<T, bool>? isSuccess = null,
		Func<T, string>? failureReason = null)
		=> CallWithRetryAsync(
			createRest: CreateRest,
			call: call,
			retryPrefix: $"[{exchangeType}] {DescribeProxy()}",
			log: log,
			ct: ct,
			isSuccess: isSuccess,
			failureReason: failureReason);

	/// <summary>
	/// Each resubscription reads Socket again, so after a refresh it gets a client rebuilt from the
	/// factory rather than the disposed one.
	/// </summary>
	public Task SuperviseSubscriptionAsync(
		Func<TSocketClient, Task<CallResult<UpdateSubscription>>> call,
		Guid guid,
		Action<string, Exception?>? log = null)
		=> SuperviseSubscriptionAsync(
			createSocket: () => Socket,
			call: call,
			guid: guid,
			log: log);
}
