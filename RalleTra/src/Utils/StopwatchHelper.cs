/*
 * Extends Stopwatch so timing starts at construction and elapsed time goes to debug output.
 * LogTime shares one lazily created static instance, so its times count from the first LogTime
 * call.
 */
using System;
using System.Diagnostics;

namespace RalleTra.Utils
{
    public class StopwatchHelper: Stopwatch
    {
        public StopwatchHelper()
            : base()
        {
            this.Start();
        }


        public string ElapsedTime()
        {
            TimeSpan ts = this.Elapsed;
            // Prints hh:mm:ss.cc; hours come from TotalHours, so they do not wrap at 24, and
            // milliseconds / 10 gives hundredths.
            return String.Format("{0:00}:{1:00}:{2:00}.{3:00}", (int)ts.TotalHours, ts.Minutes, ts.Seconds, ts.Milliseconds / 10);
        }

        public void DebugWrite(string addText = "{0}")
        {
            System.Diagnostics.Debug.WriteLine(String.Format("STOPWATCH: " + addText, this.ElapsedTime()));
        }

        static StopwatchHelper globalStopWatch = null;
        public static void LogTime(string msg = "")
        {
            if (globalStopWatch == null)
                globalStopWatch = new StopwatchHelper();
            // Braces in the message are text, not format items.
            if (msg != "")
                msg = msg.Replace("{", "{{").Replace("}", "}}") + " ";
            globalStopWatch.DebugWrite(msg + "{0}");
        }

    }

}
