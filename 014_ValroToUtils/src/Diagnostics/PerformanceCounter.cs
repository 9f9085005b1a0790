/*
 * Times named intervals: TickStart and TickEnd stamp the local clock into two shared static
 * dictionaries keyed by id, and the other methods read them back as millisecond deltas or as text.
 * Calling TickStart again for an id overwrites its earlier start.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;

namespace ValroTo.Utils.Diagnostics
{
    public class PerformanceCounter
    {
        public static ConcurrentDictionary<string, DateTime> counters_start = new ConcurrentDictionary<string, DateTime>();
        public static ConcurrentDictionary<string, DateTime> counters_end = new ConcurrentDictionary<string, DateTime>();

        public static void TickStart(string id)
        {
            counters_start[id] = DateTime.Now;
        }

        public static void TickEnd(string id)
        {
            counters_end[id] = DateTime.Now;
        }

        /// <summary>
        /// Returns -1 when no end was recorded for the id; for example, start 12:00:00.000 and end
        /// 12:00:00.250 give 250.
        /// </summary>
        public static double GetDeltaMS(string id)
        {
            if (counters_end.ContainsKey(id))
            {
                TimeSpan ts = counters_end[id].Subtract(counters_start[id]);
                return ts.TotalMilliseconds;
            }

            return -1;
        }

        public static void Clear()
        {
            // Replaces both dictionaries instead of clearing them, so code holding the old
            // instances keeps its entries.
            counters_start = new ConcurrentDictionary<string, DateTime>();
            counters_end = new ConcurrentDictionary<string, DateTime>();
        }

        public static string GetSummary()
        {
            StringBuilder builder = new StringBuilder();
            // Walks the started ids and expects each one to have an end entry; the entries are
            // joined with no separator between them.
            foreach (string k in counters_start.Keys)
            {
                builder.Append("ThreadID: " + k + "=>" + counters_end[k].Subtract(counters_start[k]).TotalMilliseconds.ToString() + " MS");
            }

            return builder.ToString();
        }

        public static string GetDetails()
        {
            StringBuilder builder = new StringBuilder();
            foreach (string k in counters_start.Keys)
            {
                builder.Append("ThreadID: " + k + "Start=>" + counters_start[k].ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffffffK") + " End=>" + counters_end[k].ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffffffK") + Environment.NewLine);
            }

            return builder.ToString();
        }
    }
}
