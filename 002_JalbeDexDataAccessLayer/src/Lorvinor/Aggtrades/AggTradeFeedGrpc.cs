using Grpc.Core;

namespace Lorvinor.Aggtrades
{
    /// <summary>
    /// Client side of the lorvinor.aggtrades.AggTradeFeed service, in the shape Grpc.Tools generates:
    /// one server-streaming call, Subscribe(SubscribeRequest) → stream of StreamEnvelope.
    /// </summary>
    public static partial class AggTradeFeed
    {
        /// <summary>
        /// This must equal the package-qualified service name in the .proto, since calls go to
        /// /lorvinor.aggtrades.AggTradeFeed/Subscribe.
        /// </summary>
        static readonly string __ServiceName = "lorvinor.aggtrades.AggTradeFeed";

        static readonly Marshaller<SubscribeRequest> __Marshaller_SubscribeRequest =
            Marshallers.Create(message => Google.Protobuf.MessageExtensions.ToByteArray(message), SubscribeRequest.Parser.ParseFrom);

        static readonly Marshaller<StreamEnvelope> __Marshaller_StreamEnvelope =
            Marshallers.Create(message => Google.Protobuf.MessageExtensions.ToByteArray(message), StreamEnvelope.Parser.ParseFrom);

        /// <summary>
        /// This is a server-streaming call: one request is sent, then responses are read until the
        /// server ends the stream or the call is cancelled.
        /// </summary>
        static readonly Method<SubscribeRequest, StreamEnvelope> __Method_Subscribe = new Method<SubscribeRequest, StreamEnvelope>(
            MethodType.ServerStreaming,
            __ServiceName,
            "Subscribe",
            __Marshaller_SubscribeRequest,
            __Marshaller_StreamEnvelope);

        public partial class AggTradeFeedClient : ClientBase<AggTradeFeedClient>
        {
            public AggTradeFeedClient(ChannelBase channel) : base(channel)
            {
            }

            public AggTradeFeedClient(CallInvoker callInvoker) : base(callInvoker)
            {
            }

            protected AggTradeFeedClient() : base()
            {
            }

            protected AggTradeFeedClient(ClientBaseConfiguration configuration) : base(configuration)
            {
            }

            /// <summary>
            /// A deadline or cancellation token ends the whole stream, not a single message.
            /// </summary>
            public virtual AsyncServerStreamingCall<StreamEnvelope> Subscribe(SubscribeRequest request, Metadata headers = null,
                DateTime? deadline = null, CancellationToken cancellationToken = default)
            {
                return Subscribe(request, new CallOptions(headers, deadline, cancellationToken));
            }

            public virtual AsyncServerStreamingCall<StreamEnvelope> Subscribe(SubscribeRequest request, CallOptions options)
            {
                // The host is passed as null, so the channel's own target decides where the call
                // goes.
                return CallInvoker.AsyncServerStreamingCall(__Method_Subscribe, null, options, request);
            }

            /// <summary>
            /// ClientBase calls this to create configured copies of the client, as WithHost does.
            /// </summary>
            protected override AggTradeFeedClient NewInstance(ClientBaseConfiguration configuration)
            {
                return new AggTradeFeedClient(configuration);
            }
        }
    }
}
