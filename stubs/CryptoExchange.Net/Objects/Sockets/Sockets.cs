// Stand-in for CryptoExchange.Net (not served here): what a socket subscription hands its callback (DataEvent) and the handle a
// subscribe call returns (UpdateSubscription). Subscriptions are registrations on the stand-in exchange; closing one removes it.
namespace CryptoExchange.Net.Objects.Sockets
{
    public class DataEvent<T>
    {
        public DataEvent(T data, string? symbol, SocketUpdateType? updateType = SocketUpdateType.Update, DateTime? dataTime = null,
            string? streamId = null)
        {
            Data = data;
            Symbol = symbol;
            UpdateType = updateType;
            DataTime = dataTime;
            StreamId = streamId;
            ReceiveTime = DateTime.UtcNow;
        }

        public T Data { get; }
        public string? Symbol { get; }
        public SocketUpdateType? UpdateType { get; }
        public DateTime? DataTime { get; }
        public DateTime ReceiveTime { get; }
        public string? StreamId { get; }

        public DataEvent<TOut> As<TOut>(TOut data) => new(data, Symbol, UpdateType, DataTime, StreamId);
    }

    public class UpdateSubscription
    {
        private static int _lastId;
        private readonly Action _unregister;
        private int _closed;

        public UpdateSubscription(Action unregister)
        {
            _unregister = unregister;
            Id = Interlocked.Increment(ref _lastId);
        }

        public int Id { get; }

        /// <summary>One subscription for several registrations (one stream carrying several topics): closing it closes them all, and
        /// their connection events are its own.</summary>
        public static UpdateSubscription Combine(params UpdateSubscription[] parts)
        {
            var combined = new UpdateSubscription(() =>
            {
                foreach (var part in parts)
                    part.CloseAsync();
            });
            foreach (var part in parts)
            {
                part.ConnectionLost += () => combined.ConnectionLost?.Invoke();
                part.ConnectionClosed += () => combined.CloseAsync();
                part.ConnectionRestored += downtime => combined.ConnectionRestored?.Invoke(downtime);
                part.cancellationRequested += downtime => combined.cancellationRequested?.Invoke(downtime);
                part.Exception += ex => combined.Exception?.Invoke(ex);
            }
            return combined;
        }

        /// <summary>The connection dropped; updates stop until it is restored.</summary>
        public event Action? ConnectionLost;

        /// <summary>The subscription was closed and gets no more updates.</summary>
        public event Action? ConnectionClosed;

        /// <summary>Processing an update failed; the stand-in exchange's feed raises none of its own.</summary>
        public event Action<Exception>? Exception;

        /// <summary>The connection came back after the given downtime.</summary>
        public event Action<TimeSpan>? ConnectionRestored;

        /// <summary>
        /// Raised after the connection came back (with the downtime), asking the owner to resynchronise what it follows; an order
        /// book registers its resync here.
        /// </summary>
        public event Action<TimeSpan>? cancellationRequested;

        internal bool Paused { get; private set; }

        public Task CloseAsync()
        {
            if (Interlocked.Exchange(ref _closed, 1) == 1)
                return Task.CompletedTask;
            _unregister();
            ConnectionClosed?.Invoke();
            return Task.CompletedTask;
        }

        public Task CloseAsync(CancellationToken ct) => CloseAsync();

        /// <summary>Drops and restores the connection: ConnectionLost, then ConnectionRestored and the resync request.</summary>
        public Task ReconnectAsync()
        {
            if (_closed == 1)
                return Task.CompletedTask;
            var lostAt = DateTime.UtcNow;
            Paused = true;
            ConnectionLost?.Invoke();
            Paused = false;
            var downtime = DateTime.UtcNow - lostAt;
            ConnectionRestored?.Invoke(downtime);
            cancellationRequested?.Invoke(downtime);
            return Task.CompletedTask;
        }
    }
}
