using System;
using System.Diagnostics;

namespace Norrano.Diagnostics
{
    /// <summary>
    /// Writes the program's diagnostic lines, the entry type and the message, to the trace output.
    /// </summary>
    public static class DebugConsole
    {
        public static void WriteLine(Exception exception, EventLogEntryType entryType)
        {
            WriteLine(exception.ToString(), entryType);
        }

        public static void WriteLine(string message, EventLogEntryType entryType)
        {
            Trace.WriteLine(string.Format("{0}: {1}", entryType, message));
        }
    }
}
