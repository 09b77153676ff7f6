/*
 * Exposes three settable NLog loggers; LogAttribute resolves and writes to Logger.
 */
using NLog;

namespace TeltaDex.Managers.Interfaces
{
    public interface ILogManager
    {
        ILogger Logger { get; set; }
        ILogger SystemLogger { get; set; }
        ILogger NetDiagnosticLogger { get; set; }
    }
}
