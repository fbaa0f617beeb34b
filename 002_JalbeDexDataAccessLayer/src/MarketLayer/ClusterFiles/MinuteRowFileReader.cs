/*
 * Streams fixed-size MinuteRow records from the cluster file for a key. Both readers open the file
 * with shared read/write access, skip the header with ReadHeader, then copy each record's bytes
 * straight into a MinuteRow. ReadRange also filters by timestamp, expecting rows stored newest
 * first. Cancellation is checked before each record and ends enumeration without an error.
 */
using System.Buffers.Binary;
using System.Runtime.InteropServices;
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.DataAccessLayer.Services.ClusterServices;

namespace JalbeDex.DataAccessLayer.MarketLayer.ClusterFiles;

internal static class MinuteRowFileReader
{
    public static IEnumerable<MinuteRow> ReadAll(string key, SimpleCancel cancel)
    {
        var path = ClusterPaths.FilePath(key);
        // A missing file yields an empty sequence rather than throwing.
        if (!File.Exists(path) || cancel.IsCanceled) yield break;
        using var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        var header = ReadHeader(fs);
        var recSz  = Marshal.SizeOf<MinuteRow>();
        // Integer division drops a trailing partial record; with 32-byte rows and 100 bytes after
        // the header, three rows are read.
        var cnt    = (fs.Length - header) / recSz;
        var buf    = new byte[recSz];
        if (cancel.IsCanceled) yield break;
        for (long i = 0; i < cnt; i++)
        {
            if (cancel.IsCanceled) yield break;
            fs.ReadExactly(buf);
            yield return MemoryMarshal.Read<MinuteRow>(buf);
        }
    }

    public static IEnumerable<MinuteRow> ReadRange(string key, long maxTsMs, long minTsMs, SimpleCancel cancel)
    {
        var path = ClusterPaths.FilePath(key);
        if (!File.Exists(path) || cancel.IsCanceled) yield break;
        using var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        var header = ReadHeader(fs);
        var recSz  = Marshal.SizeOf<MinuteRow>();
        var cnt    = (fs.Length - header) / recSz;
        var buf    = new byte[recSz];
        if (cancel.IsCanceled) yield break;
        for (long i = 0; i < cnt; i++)
        {
            if (cancel.IsCanceled) yield break;
            fs.ReadExactly(buf);
            var r = MemoryMarshal.Read<MinuteRow>(buf);
            // Rows newer than maxTsMs are skipped; the first row older than minTsMs stops the
            // read. With bounds 300 and 100, rows 400, 300, 200, 50 yield 300 and 200.
            if (r.MinuteTsMs > maxTsMs) continue;
            if (r.MinuteTsMs < minTsMs) break;
            yield return r;
        }
    }

    private static long ReadHeader(FileStream stream)
    {
        // A fixed 15-byte header, whose first five bytes must match the expected ASCII tag.
        Span<byte> buffer = stackalloc byte[15];
        stream.ReadExactly(buffer);
        if (System.Text.Encoding.ASCII.GetString(buffer[..5]) != JalbeDex.ApplicationCore.Helpers.vk.겒걺()) throw new InvalidDataException(JalbeDex.ApplicationCore.Helpers.vk.겒걦());
        BinaryPrimitives.ReadInt32LittleEndian(buffer.Slice(5, 4));
        // The ushort at offset 13 gives how many extra header bytes follow.
        var exLen = BinaryPrimitives.ReadUInt16LittleEndian(buffer.Slice(13, 2));
        if (exLen > 0) stream.Seek(exLen, SeekOrigin.Current);
        return 15 + exLen;
    }
}
