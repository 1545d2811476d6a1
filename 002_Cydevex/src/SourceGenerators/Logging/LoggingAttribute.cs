/*
 * Declares an attribute used at most once on a class or struct, not inherited by derived types,
 * that stores two logger names.
 */
using System;

namespace Cydevex.SourceGenerators.Logging;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false, AllowMultiple = false)]
internal sealed class LoggingAttribute : Attribute
{
    /// <summary>
    /// Each name is stored as given, so null or empty strings pass through unchecked.
    /// </summary>
    public LoggingAttribute(
        string staticLoggerName = "StaticLogger",
        string instanceLoggerName = "_logger")
    {
        StaticLoggerName = staticLoggerName;
        InstanceLoggerName = instanceLoggerName;
    }

    public string StaticLoggerName { get; }
    public string InstanceLoggerName { get; }
}
