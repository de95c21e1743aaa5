/*
 * Reports a set-back clock by scanning the Windows System event log for any entry written after
 * the end of the given day.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Belsarel.Licensing
{
    public static class ClockManipulationDetector
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool DetectClockManipulation(DateTime thresholdTime)
        {
            // A threshold at 10:00 becomes 23:59:59 of the same day, so only entries from a later
            // day count.
            DateTime thr = new DateTime(thresholdTime.Year, thresholdTime.Month, thresholdTime.Day, 23, 59, 59);
            EventLog log = new EventLog("system");
            foreach (EventLogEntry entry in log.Entries)
            {
                if (entry.TimeWritten > thr)
                    return true;
            }
            return false;
        }
    }
}
