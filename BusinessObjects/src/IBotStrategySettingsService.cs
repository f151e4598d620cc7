/*
 * Stores per-bot strategy settings, records the last run per bot and strategy key, and reports
 * whether a strategy may be scheduled.
 */
using BusinessObjects.BusinessObjects;

namespace BusinessObjects;

public interface IBotStrategySettingsService
{
    BotStrategySettings GetForBot(int botId);

    void SaveForBot(BotStrategySettings settings);

    IEnumerable<BotStrategySettings> GetAll();

    bool IsEligibleForSchedule(int botId, string strategy);
    
    DateTime? GetLastRun(int botId, string strategy);

    void SetLastRun(int botId, string strategy, DateTime whenUtc);
}
