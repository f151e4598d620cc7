/*
 * Holds per-bot strategy switches and maps a strategy name to its flag.
 */
namespace BusinessObjects.BusinessObjects
{
    public class BotStrategySettings
    {
        public int BotId { get; set; }
        public bool ScheduleEnabled { get; set; }
        public bool Default { get; set; }
        public bool Python { get; set; }
        public bool Graph { get; set; }
        public bool Global { get; set; }

        /// <summary>
        /// Matching is exact and case-sensitive: "python" returns Python, but "Python" or any
        /// unknown name returns false.
        /// </summary>
        public bool IsEnabled(string strategy)
            => strategy switch
            {
                "default" => Default,
                "python" => Python,
                "graph" => Graph,
                "global" => Global,
                _ => false,
            };
    }
}
