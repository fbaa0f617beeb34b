using System.Runtime.InteropServices;
using System.Text;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.DataAccessLayer.Services.ClusterServices;
using Xunit;

namespace JalbeDex.Tests.DataAccessLayer;

public class ClusterFileTests
{
    [Fact]
    public void Minute_rows_are_appended_after_one_header_and_survive_reopening_until_cleanup()
    {
        // Cluster files go under a fresh temp directory for this test, so the writes and
        // CleanupAll below only touch files the test made.
        ClusterPaths.TestBaseDirOverride = Directory.CreateTempSubdirectory("jalbedex-clusters").FullName;
        var rowSize = Marshal.SizeOf<MinuteRow>();
        // The header is 15 fixed bytes, then the symbol: "PFHDR" at 0, row size at 5, the second
        // constructor argument at 9, symbol at 15. For "BTCUSDT" that is 15 + 7 = 22 bytes.
        var headerSize = 15 + "BTCUSDT".Length;
        var path = ClusterPaths.FilePath("BTCUSDT");

        using (var writer = new ClusterFileWriter("BTCUSDT", 100))
            writer.AppendRows([new MinuteRow { MinuteTsMs = 60_000, Price = 101, BidVol = 1.5 }, new MinuteRow { MinuteTsMs = 60_000, Price = 102, AskVol = 2 }]);
        // Reopening the same symbol appends after the existing rows and writes no second header,
        // so the file holds one header and three rows.
        using (var reopened = new ClusterFileWriter("BTCUSDT", 100))
            reopened.AppendRows([new MinuteRow { MinuteTsMs = 120_000, Price = 103 }]);

        var bytes = File.ReadAllBytes(path);
        Assert.Equal("PFHDR", Encoding.ASCII.GetString(bytes, 0, 5));
        Assert.Equal(rowSize, BitConverter.ToInt32(bytes, 5));
        Assert.Equal(100, BitConverter.ToInt32(bytes, 9));
        Assert.Equal("BTCUSDT", Encoding.UTF8.GetString(bytes, 15, 7));
        Assert.Equal(headerSize + 3 * rowSize, bytes.Length);
        Assert.Equal(103, MemoryMarshal.Read<MinuteRow>(bytes.AsSpan(headerSize + 2 * rowSize)).Price);

        using (var writer = new ClusterFileWriter("BTCUSDT", 100))
            writer.TruncateBodyKeepingHeader();
        // Truncating keeps exactly the header, so the file is back to 22 bytes.
        Assert.Equal(headerSize, new FileInfo(path).Length);

        ClusterPaths.CleanupAll();
        Assert.False(File.Exists(path));
    }
}
