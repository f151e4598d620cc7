namespace BusinessObjects.BusinessObjects
{
    /// <summary>Outcome of a one-shot market scan run — written to the job log by the runner job.</summary>
    public class MarketScanRunSummary
    {
        public string Source { get; set; }    // "scheduled" | "manual"
        public string Status { get; set; }    // Success | Skipped:* | Error | Aborted
        public int Coins { get; set; }
        public int AiComments { get; set; }
        public bool Skipped { get; set; }
        public string Message { get; set; }

        public override string ToString()
        {
            // When Skipped is set, the other fields are ignored in the text because no scan was
            // performed.
            return Skipped
                ? "skipped: a scan is already in progress"
                : $"source={Source} status={Status} coins={Coins} aiComments={AiComments} {Message}";
        }
    }
}
