/*
 * Reads HTTP content into a UTF-8 string by copying its stream in 8192-byte chunks. It stops at
 * end of stream or once Content-Length bytes have been read, and disposes the stream whether or
 * not reading fails.
 */
using System.IO;
using System.Net.Http;
using System.Runtime.ExceptionServices;
using System.Text;

namespace JalbeDex.ApplicationCore.Extensions;

public static class HttpClientExtensions
{
    public static async Task<string> ReadAsStringSafeAsync(
        this HttpContent content,
        CancellationToken cancellationToken = default)
    {
        var length = content.Headers.ContentLength;

        var stream = await content.ReadAsStreamAsync(cancellationToken);

        Exception? exception = null;

        try
        {
            // A known length presizes the buffer; for example, a length of 20000 takes reads of
            // 8192, 8192 and 3616 bytes, then total equals length and the loop ends.
            using var output = length == null ? new MemoryStream() : new MemoryStream((int)length);

            byte[] bytes = new byte[8192];
            long total = 0;
            int read;
            do
            {
                read = await stream.ReadAsync(bytes.AsMemory(0, bytes.Length), cancellationToken);
                if (read == 0)
                    break;

                await output.WriteAsync(bytes, 0, read, cancellationToken);
                total += read;
            } while (!length.HasValue || total < length.Value);

            return Encoding.UTF8.GetString(output.ToArray());
        }
        catch (Exception e)
        {
            // The exception is kept so it can be rethrown after the finally block has disposed the
            // stream.
            exception = e;
        }
        finally
        {
            await stream.DisposeAsync();
        }

        // Rethrows with the original stack trace kept.
        ExceptionDispatchInfo.Capture(exception!).Throw();

        // Never reached, because Throw always throws; the compiler needs a return here.
        return string.Empty;
    }
}
