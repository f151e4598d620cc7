using System;
using Newtonsoft.Json.Linq;

namespace BusinessObjects.BusinessObjects
{
    /// <summary>Outcome of a market scan run — top ranked coins, optional AI comments, lifecycle status.</summary>
    public class MarketScanResult
    {
        /// <summary>"scheduled" or "manual".</summary>
        public string Source { get; set; }
        /// <summary>
        /// Both timestamps are null until a run starts or finishes.
        /// </summary>
        public DateTime? StartedAt { get; set; }
        public DateTime? FinishedAt { get; set; }

        /// <summary>Success | Error | Aborted | Skipped:AiDisabled | Skipped:NoApiKey | Skipped:NoTrendingFeed.</summary>
        public string Status { get; set; }
        public string Message { get; set; }

        /// <summary>Snapshot of the universe + scores + optional AI comments.</summary>
        public JArray Rows { get; set; } = new JArray();
        public string AiBackground { get; set; }
        public string AiModel { get; set; }

        /// <summary>True while a scan run is in flight.</summary>
        public bool Running { get; set; }

        /// <summary>Current effective defaults (saved setting or built-in default) shown/edited in the dialog.</summary>
        public MarketScanOptions Defaults { get; set; }

        /// <summary>Allowed range for the universe size (clamped on Save).</summary>
        public int UniverseSizeMin { get; set; }
        public int UniverseSizeMax { get; set; }
        public int AiMaxCoinsMax { get; set; }
    }
}
