// Stand-in plumbing: lets one plain-http port serve both HTTP/1.1 (REST routes, websockets) and HTTP/2 with
// prior knowledge (the gRPC feed, which the app reaches at the same address as the REST routes). Kestrel
// picks HTTP/2 on a port that also speaks HTTP/1.1 only through ALPN, so a connection that opens with the
// HTTP/2 preface ("PRI * HTTP/2.0") is marked as having negotiated "h2".
using System.Buffers;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Connections;
using Microsoft.AspNetCore.Connections.Features;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.AspNetCore.Server.Kestrel.Core.Features;

namespace JalbeDex.ServerStandIn;

public static class PriorKnowledgeHttp2
{
    private static readonly byte[] PrefaceStart = "PRI"u8.ToArray();

    public static void UsePriorKnowledgeHttp2(this ListenOptions listen)
    {
        listen.Protocols = HttpProtocols.Http1AndHttp2;
        listen.Use(next => async connection =>
        {
            var input = connection.Transport.Input;
            while (true)
            {
                var read = await input.ReadAsync();
                var buffer = read.Buffer;
                if (buffer.Length >= PrefaceStart.Length || read.IsCompleted)
                {
                    var isHttp2 = buffer.Length >= PrefaceStart.Length && buffer.Slice(0, PrefaceStart.Length).ToArray().AsSpan().SequenceEqual(PrefaceStart);
                    input.AdvanceTo(buffer.Start);
                    if (isHttp2)
                    {
                        connection.Features.Set<ITlsConnectionFeature>(new NegotiatedHttp2());
                        connection.Features.Set<ITlsApplicationProtocolFeature>(new NegotiatedHttp2());
                    }
                    break;
                }
                input.AdvanceTo(buffer.Start, buffer.End);
            }
            await next(connection);
        });
    }

    private sealed class NegotiatedHttp2 : ITlsConnectionFeature, ITlsApplicationProtocolFeature
    {
        public X509Certificate2? ClientCertificate { get; set; }
        public Task<X509Certificate2?> GetClientCertificateAsync(CancellationToken cancellationToken) => Task.FromResult<X509Certificate2?>(null);
        public ReadOnlyMemory<byte> ApplicationProtocol => "h2"u8.ToArray();
    }
}
