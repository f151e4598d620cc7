/*
 * Contract for listing, adding, updating and restarting trade bots, and for generating one setup
 * script covering all bots.
 */
namespace BusinessObjects;

using global::BusinessObjects.BusinessObjects;

public interface IBotService
{
    List<TradeBot> GetBots(bool showRetired);

    void RestartBot(TradeBot bot);

    void AddBot(int adviserId, string symbol, string timeframe);

    void UpdateBot(TradeBot bot);

    string GenerateAllBotsSetupScript();
}
