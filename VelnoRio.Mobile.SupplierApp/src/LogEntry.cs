/*
 * SQLite row that collects log lines in Data under a Type heading, with TimeStamp set when the
 * object is created. ToString prints the heading and the time, then the lines.
 */
using System;
using System.Diagnostics;

namespace VelnoRio.Mobile.SupplierApp
{
    public class LogEntry : IHasAutoIncrementValue
    {
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int LocalId { get; set; }

        public string Type { get; set; }

        public string Data { get; set; }

        public DateTime TimeStamp { get; set; } = DateTime.Now;

        public LogEntry()
        {
        }

        public void Log(string title, object value)
        {
            // value must not be null, since ToString is called on it.
            AppendLine(title + ": " + value.ToString());
        }

        public void LogTime(Stopwatch stopWatch)
        {
            AppendLine(FormatStopWatch(stopWatch));
        }

        public void LogTime(string title, Stopwatch stopWatch, params object[] additionalData)
        {
            AppendLine(title + ": " + FormatStopWatch(stopWatch) + (additionalData.Length > 0 ? " " + string.Join(" ", additionalData) : ""));
        }

        private static string FormatStopWatch(Stopwatch stopWatch)
        {
            // Stops the stopwatch, so a caller timing another span must restart it.
            stopWatch.Stop();

            TimeSpan ts = stopWatch.Elapsed;
            // Hundredths come from milliseconds / 10, so 62.345 seconds prints "00:01:02.34"; days
            // are not printed.
            return $"{ts.Hours:00}:{ts.Minutes:00}:{ts.Seconds:00}.{ts.Milliseconds / 10:00}";
        }

        private void AppendLine(string text)
        {
            // The first line is appended without a leading newline.
            Data += string.IsNullOrWhiteSpace(Data) ? text : Environment.NewLine + text;
        }

        public string AsString => ToString();

        public override string ToString()
        {
            return $"{Type} ({TimeStamp}){Environment.NewLine}{Data}";
        }
    }
}
