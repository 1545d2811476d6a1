/*
 * Provides an async lock with a single holder, built on a semaphore whose releaser may be disposed
 * more than once. It also adds extensions that run a ValueTask without awaiting it and log any
 * exception at error level instead of letting it escape.
 */
using Cydevex.Extensions.Logging;
using ZLogger;

namespace Cydevex.Extensions.Threading;

/// <summary>
/// An async mutual exclusion: dispose the result of LockAsync to release it.
/// </summary>
public sealed class AsyncLocker
{
    private readonly SemaphoreSlim _semaphore = new(1, 1);

    public async ValueTask<IDisposable> LockAsync()
    {
        await _semaphore.WaitAsync().ConfigureAwait(false);
        return new Releaser(_semaphore);
    }

    private sealed class Releaser(SemaphoreSlim semaphore) : IDisposable
    {
        private int _released;

        public void Dispose()
        {
            // Only the first Dispose releases; a second one, even from another thread, would
            // otherwise push the count past its maximum of one and throw.
            if (Interlocked.Exchange(ref _released, 1) == 0) semaphore.Release();
        }
    }
}

public static class TaskExtensions
{
    private static readonly Microsoft.Extensions.Logging.ILogger Logger = LogManager.CreateLogger(nameof(TaskExtensions));

    /// <summary>
    /// It is async void so callers need not await, and the catch keeps exceptions from escaping it.
    /// </summary>
    public static async void FireAndForget(this ValueTask task)
    {
        try
        {
            await task.ConfigureAwait(false);
        }
        catch (Exception e)
        {
            Logger.OnError()?.ZLogError(e, $"{e.Message}");
        }
    }

    public static async void FireAndForget<T>(this ValueTask<T> task)
    {
        try
        {
            await task.ConfigureAwait(false);
        }
        catch (Exception e)
        {
            Logger.OnError()?.ZLogError(e, $"{e.Message}");
        }
    }
}
