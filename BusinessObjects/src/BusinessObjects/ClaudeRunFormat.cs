/*
 * Formats run durations and costs as short display strings and joins them into a success footer.
 */
namespace BusinessObjects.BusinessObjects
{
    public static class ClaudeRunFormat
    {
        /// <summary>
        /// Negative input is clamped to zero and sub-second remainders are dropped; for example
        /// 3725000 ms gives 3725 s, shown as 1h 02m 05s, and 65000 ms gives 1m 05s.
        /// </summary>
        public static string Duration(long millis)
        {
            if (millis < 0) { millis = 0; }
            long totalSeconds = millis / 1000;
            long h = totalSeconds / 3600;
            long m = (totalSeconds % 3600) / 60;
            long s = totalSeconds % 60;
            if (h > 0) { return $"{h}h {m:D2}m {s:D2}s"; }
            if (m > 0) { return $"{m}m {s:D2}s"; }
            return $"{s}s";
        }

        public static string Cost(double usd)
        {
            // Invariant culture keeps a dot as the decimal separator whatever the machine locale,
            // so 1.5 becomes $1.50.
            return "$" + usd.ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
        }

        public static string OkFooter(long durationMs, int numTurns, double costUsd)
        {
            return $"✓ OK {Duration(durationMs)}, {numTurns} turns, cost={Cost(costUsd)}";
        }
    }
}
