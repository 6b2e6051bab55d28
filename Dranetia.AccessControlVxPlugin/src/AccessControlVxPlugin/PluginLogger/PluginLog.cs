using System.Diagnostics;

namespace PluginLogger
{
    /// <summary>
    /// Writes the plug-in's log lines through System.Diagnostics.Trace, each tagged with the log's name.
    /// </summary>
    public class PluginLog
    {
        private readonly string _name;

        public PluginLog(string name)
        {
            _name = name;
        }

        public void TraceInformation(string message)
        {
            Trace.TraceInformation("[{0}] {1}", _name, message);
        }

        public void TraceError(string message)
        {
            Trace.TraceError("[{0}] {1}", _name, message);
        }

        /// <summary>
        /// A failure the plug-in cannot work around, logged as an error marked critical.
        /// </summary>
        public void TraceCritical(string message)
        {
            Trace.TraceError("[{0}] CRITICAL {1}", _name, message);
        }
    }
}
