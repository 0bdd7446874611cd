// Stand-in for the maker's logging library (namespace MqUtilsNET), which this project can't have:
// the one member MqDashBoard calls, writing through System.Diagnostics.Trace.
using System.Diagnostics;

namespace MqUtilsNET
{
    public static class MqEventLog
    {
        public enum EventLogLevel { Debug }

        public static void LogInformation(string message, EventLogLevel level)
        {
            Trace.WriteLine(message, level.ToString());
        }
    }
}
