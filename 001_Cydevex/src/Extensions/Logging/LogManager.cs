using Microsoft.Extensions.Logging;
using ZLogger;

namespace Cydevex.Extensions.Logging;

/// <summary>
/// One ZLogger console factory for the whole program; every level goes to standard error.
/// </summary>
public static class LogManager
{
    private static readonly ILoggerFactory Factory = LoggerFactory.Create(builder =>
        builder.SetMinimumLevel(LogLevel.Information).AddZLoggerConsole(options => options.LogToStandardErrorThreshold = LogLevel.Trace));

    public static ILogger CreateLogger(string categoryName) => Factory.CreateLogger(categoryName);

    public static ILogger<T> CreateLogger<T>() => Factory.CreateLogger<T>();

    public static ILogger? OnError(this ILogger logger) => logger.IsEnabled(LogLevel.Error) ? logger : null;

    public static ILogger? OnTrace(this ILogger logger) => logger.IsEnabled(LogLevel.Trace) ? logger : null;
}
