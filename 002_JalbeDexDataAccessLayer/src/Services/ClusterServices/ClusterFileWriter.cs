/*
 * Stores per-symbol binary cluster files and appends fixed-size rows to them. ClusterPaths
 * resolves the base directory (the override if set, otherwise a folder under application data,
 * created on each access) and maps a symbol to its file. ClusterFileWriter opens that file, writes
 * a header only when the file is new, then appends raw MinuteRow bytes at the end. The header is a
 * 15-byte prologue followed by the UTF-8 symbol, and truncation reads it back to keep exactly that
 * prefix. Appends, truncation and disposal share one lock.
 */
using System.Buffers.Binary;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using JalbeDex.ApplicationCore.Primitives.Records;

namespace JalbeDex.DataAccessLayer.Services.ClusterServices;

public static class ClusterPaths
{
    private static string? _testBaseDirOverride;
    public static string? TestBaseDirOverride
    {
        get => _testBaseDirOverride;
        set => _testBaseDirOverride = value;
    }

    /// <summary>
    /// Each read creates the directory if needed, so callers can write into it at once; a non-null
    /// override replaces the default location entirely.
    /// </summary>
    public static string BaseDir
    {
        get
        {
            if (TestBaseDirOverride != null)
            {
                Directory.CreateDirectory(TestBaseDirOverride);
                return TestBaseDirOverride;
            }
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".pf_compat", ".tmp");
            Directory.CreateDirectory(dir);
            return dir;
        }
    }

    /// <summary>
    /// Example: symbol "ABC.h" maps to BaseDir/ABC.h.clusters.
    /// </summary>
    public static string FilePath(string symbol)
    {
        return Path.Combine(BaseDir, symbol + ".clusters");
    }

    public static void CleanupAll()
    {
        if (!Directory.Exists(BaseDir)) return;
        foreach (var file in Directory.EnumerateFiles(BaseDir, "*.clusters", SearchOption.TopDirectoryOnly))
        {
            // Delete failures, such as a file still held open, are swallowed so the loop goes on
            // with the remaining files.
            try { File.Delete(file); } catch { }
        }
    }
}

public sealed class ClusterFileWriter : IDisposable
{
    private readonly string _path;
    private readonly FileStream _fs;
    private readonly int _priceScale;
    private bool _headerWritten;
    private bool _disposed;
    private readonly object _sync = new();

    public ClusterFileWriter(string symbol, int priceScale)
    {
        _priceScale = priceScale;
        _path = ClusterPaths.FilePath(symbol);
        // Existence is checked before opening because afterwards OpenOrCreate leaves a new file
        // and an existing one looking alike.
        bool fileExists = File.Exists(_path);
        // FileShare.Read lets other handles read the file while this writer holds it, but not
        // write it.
        _fs = new FileStream(_path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
        
        // An existing file is assumed to carry its header already and is not re-read here.
        if (!fileExists) WriteHeader(symbol);
        else _headerWritten = true;

        // Seeking to the end makes every later write an append, both for reopened files and right
        // after a fresh header.
        _fs.Seek(0, SeekOrigin.End);
    }

    void ThrowIfDisposed()
    {
        if (_disposed) throw new ObjectDisposedException(nameof(ClusterFileWriter));
    }

    private void WriteHeader(string symbol)
    {
        // Prologue layout: 5 magic bytes, int32 row size, int32 price scale, uint16 symbol byte
        // length, all little-endian; the symbol bytes follow it.
        Span<byte> prologue = stackalloc byte[5 + 4 + 4 + 2];
        Encoding.ASCII.GetBytes("PFHDR").CopyTo(prologue);
        BinaryPrimitives.WriteInt32LittleEndian(prologue.Slice(5, 4), Marshal.SizeOf<MinuteRow>());
        BinaryPrimitives.WriteInt32LittleEndian(prologue.Slice(9, 4), _priceScale);
        var symBytes = Encoding.UTF8.GetBytes(symbol);
        BinaryPrimitives.WriteUInt16LittleEndian(prologue.Slice(13, 2), (ushort)symBytes.Length);
        _fs.Write(prologue);
        _fs.Write(symBytes);
        _headerWritten = true;
    }

    public void AppendRows(ReadOnlySpan<MinuteRow> rows)
    {
        ThrowIfDisposed();
        if (!_headerWritten) throw new InvalidOperationException("Clusters header not initialized.");
        if (rows.IsEmpty) return;

        // The disposed check is repeated inside the lock because Dispose may run between the first
        // check and taking the lock.
        lock (_sync)
        {
            if (_disposed) throw new ObjectDisposedException(nameof(ClusterFileWriter));
            // Rows are written as their raw in-memory bytes, so the body's format is MinuteRow's
            // struct layout in the machine's byte order.
            ReadOnlySpan<byte> bytes = MemoryMarshal.AsBytes(rows);
            _fs.Write(bytes);
            // Ensure readers see the appended bytes
            _fs.Flush();
        }
    }

    /// <summary>
    /// The finally restores the caller's stream position even when the magic check throws.
    /// </summary>
    private long ReadHeaderSize()
    {
        long pos = _fs.Position;
        try
        {
            _fs.Position = 0;
            Span<byte> prologue = stackalloc byte[5 + 4 + 4 + 2];
            _fs.ReadExactly(prologue);
            if (Encoding.ASCII.GetString(prologue.Slice(0, 5)) != "PFHDR")
                throw new InvalidDataException("Bad clusters file magic");
            ushort symLen = BinaryPrimitives.ReadUInt16LittleEndian(prologue.Slice(13, 2));
            // Example: a 6-byte symbol gives a 15 + 6 = 21 byte header.
            return 15 + symLen;
        }
        finally
        {
            _fs.Position = pos;
        }
    }

    public void TruncateBodyKeepingHeader()
    {
        ThrowIfDisposed();
        lock (_sync)
        {
            // Flushing first makes buffered appends reach the file before its length is cut.
            _fs.Flush(true);
            long headerSize = ReadHeaderSize();
            // Cutting to the header and moving there makes the next AppendRows start a fresh body.
            _fs.SetLength(headerSize);
            _fs.Position = headerSize;
        }
    }

    public void Dispose()
    {
        if (_disposed) return;
        lock (_sync)
        {
            if (_disposed) return;
            _disposed = true;
            try { _fs.Flush(true); } catch { }
            _fs.Dispose();
        }
        GC.SuppressFinalize(this);
    }
}
