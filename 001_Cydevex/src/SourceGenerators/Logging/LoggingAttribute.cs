/*
 * Marks a class or struct, at most once and without inheritance, with two member names: a static
 * logger, "StaticLogger" by default, and an instance logger, "_logger" by default, the name
 * FileListIoService uses for its error logging.
 */
using System;


namespace Cydevex.SourceGenerators.Logging
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false, AllowMultiple = false)]
    internal sealed class LoggingAttribute : Attribute
    {
        public LoggingAttribute(string staticLoggerName = "StaticLogger" , string instanceLoggerName = "_logger")
        {
            StaticLoggerName = staticLoggerName;
            InstanceLoggerName = instanceLoggerName;
        }

        public string StaticLoggerName { get; }
        public string InstanceLoggerName { get; }
    }
}
