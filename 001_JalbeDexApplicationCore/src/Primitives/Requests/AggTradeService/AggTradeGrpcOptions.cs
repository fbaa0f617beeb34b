/*
 * Holds mutable settings for a gRPC connection and its stream: a received-message size cap, a
 * default batch size, whether live data is included by default, keep-alive ping delay and timeout,
 * and whether several HTTP/2 connections may be opened. Each setter stores its value as given,
 * with no range or sign check, so callers must supply sensible values themselves.
 */
using System;

namespace JalbeDex.ApplicationCore.Primitives.Requests.AggTradeService;

/// <summary>
/// gRPC 连接/流配置。
/// </summary>
public sealed class AggTradeGrpcOptions
{
    /// <summary>
    /// 67,108,864 bytes is 64 × 1024 × 1024, so the cap is 64 MB unless overridden.
    /// </summary>
    private int _maxReceiveMessageSize = 67_108_864; // 64 MB
    private int _defaultBatchSize = 2000;
    /// <summary>
    /// No initializer, so live data is off by default until set to true.
    /// </summary>
    private bool _includeLiveByDefault;
    /// <summary>
    /// Defaults are a 30-second ping delay and, below, a 10-second ping timeout.
    /// </summary>
    private global::System.TimeSpan _keepAlivePingDelay = global::System.TimeSpan.FromSeconds(30);
    private global::System.TimeSpan _keepAlivePingTimeout = global::System.TimeSpan.FromSeconds(10);
    private bool _enableMultipleHttp2Connections = true;

    public int MaxReceiveMessageSize
    {
        get { return _maxReceiveMessageSize; }
        set { _maxReceiveMessageSize = value; }
    }

    public bool IncludeLiveByDefault
    {
        get { return _includeLiveByDefault; }
        set { _includeLiveByDefault = value; }
    }

    public int DefaultBatchSize
    {
        get { return _defaultBatchSize; }
        set { _defaultBatchSize = value; }
    }

    public global::System.TimeSpan KeepAlivePingDelay
    {
        get { return _keepAlivePingDelay; }
        set { _keepAlivePingDelay = value; }
    }

    public global::System.TimeSpan KeepAlivePingTimeout
    {
        get { return _keepAlivePingTimeout; }
        set { _keepAlivePingTimeout = value; }
    }

    public bool EnableMultipleHttp2Connections
    {
        get { return _enableMultipleHttp2Connections; }
        set { _enableMultipleHttp2Connections = value; }
    }
}
