/*
 * Drains a PipeReader into a buffer writer segment by segment, then completes the reader, passing
 * along any failure.
 */
using System.Buffers;
using System.IO.Pipelines;

namespace Cydevex.Extensions.IO;

public static class PipeReaderExtensions
{
    /// <summary>
    /// Copies everything the reader gives into the writer, then completes the reader.
    /// </summary>
    public static async Task CopyToAsync(this PipeReader reader, IBufferWriter<byte> writer, CancellationToken cancellationToken)
    {
        try
        {
            while (true)
            {
                var result = await reader.ReadAsync(cancellationToken).ConfigureAwait(false);
                foreach (var segment in result.Buffer)
                {
                    writer.Write(segment.Span);
                }
                // Consumes the whole buffer so the next ReadAsync returns new data; the reader
                // must be advanced before reading again.
                reader.AdvanceTo(result.Buffer.End);
                if (result.IsCompleted) break;
            }
            await reader.CompleteAsync().ConfigureAwait(false);
        }
        catch (Exception e)
        {
            // Hands the exception to the reader's completion, then rethrows it to the caller.
            await reader.CompleteAsync(e).ConfigureAwait(false);
            throw;
        }
    }
}
