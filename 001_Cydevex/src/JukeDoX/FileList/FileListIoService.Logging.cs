/*
 * Gives FileListIoService a static logger and a typed instance logger, both from the shared
 * LogManager factory.
 */
using Microsoft.Extensions.Logging;
using Cydevex.Extensions.Logging;

namespace Cydevex.JukeDoX.FileList
{
    // Written by hand for [Logging]: no generator exists.
    public sealed partial class FileListIoService
    {
        private static readonly ILogger StaticLogger = LogManager.CreateLogger(nameof(FileListIoService));
        private readonly ILogger<FileListIoService> _logger = LogManager.CreateLogger<FileListIoService>();
    }
}
