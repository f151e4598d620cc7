/*
 * Manages trade bot records on top of DataService: it lists bots, creates or updates a bot per
 * adviser, and edits bot settings, each write in its own new session. The log and data service are
 * resolved from the global container in the constructor, so the container must be built before
 * this is constructed. Restarting bots and generating setup scripts throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using Autofac;
using BusinessObjects;
using BusinessLogic.Repo;
using BusinessLogic.Repo.Domain;
using BusinessLogic;
using BusinessLogic.BusinessObjects;

namespace DallaVik;

public class BotService : IBotService
{
    private readonly IWebLog log;
    private DataService _data;

    public BotService()
    {
        log = MainService.thisGlobal.Container.Resolve<IWebLog>();
        _data = MainService.thisGlobal.Container.Resolve<DataService>();
    }

    public List<TradeBot> GetBots(bool showRetired)
    {
        return _data.GetBots(showRetired);
    }

    public void RestartBot(TradeBot bot)
    {
        throw new NotSupportedException("Restarting bots is not supported");
    }

    /// <summary>
    /// Errors are logged and swallowed, so callers cannot tell whether the bot was saved. The
    /// symbol argument appears only in log text; a new bot takes its symbol from the adviser.
    /// </summary>
    public void AddBot(int adviserId, string symbol, string timeframe)
    {
        try
        {
            using (var session = ConnectionHelper.CreateNewSession())
            {
                // Upsert on adviser: updates the existing bot instead of duplicating it.
                var existing = _data.GetBotByAdviser(session, adviserId);
                if (existing != null)
                {
                    // Only timeframe and Retired are changed on an existing bot; its risk settings
                    // are kept.
                    existing.Timeframe = timeframe;
                    existing.Retired = false;
                    _data.SaveInsertBot(session, existing);
                    log.Info($"Bot updated for adviser {adviserId} symbol {symbol}");
                    return;
                }
                // The adviserId argument is used as the adviser's magic number for this lookup.
                var adviser = _data.GetAdviserByMagicNumber(session, adviserId);
                if (adviser == null) { log.Error($"AddBot: adviser {adviserId} not found"); return; }
                // New bots start with a risk of 2 on both the buy and sell sides, with lot size
                // derived from risk.
                var bot = new BusinessLogic.Repo.Domain.DBBot
                {
                    Timeframe = timeframe,
                    Symbol = adviser.Symbol,
                    Adviser = adviser,
                    RiskBuy = 2,
                    RiskSell = 2,
                    LotsByRisk = true,
                    Retired = false
                };
                _data.SaveInsertBot(session, bot);
                log.Info($"Bot created for adviser {adviserId} symbol {symbol}");
            }
        }
        catch (Exception ex)
        {
            log.Error($"AddBot error: {ex}");
        }
    }

    /// <summary>
    /// Unlike AddBot, this rethrows after logging. A missing bot is only logged, and the method
    /// returns normally.
    /// </summary>
    public void UpdateBot(TradeBot bot)
    {
        try
        {
            using (var session = ConnectionHelper.CreateNewSession())
            {
                var db = session.Get<BusinessLogic.Repo.Domain.DBBot>(bot.Id);
                if (db == null) { log.Error($"UpdateBot: bot {bot.Id} not found"); return; }
                db.Timeframe = bot.Timeframe;
                db.RiskBuy = (short)bot.RiskBuy;
                db.RiskSell = (short)bot.RiskSell;
                db.LotsByRisk = bot.LotsByRisk;
                db.Retired = bot.Retired;
                _data.SaveInsertBot(session, db);
                log.Info($"Bot {bot.Id} updated");
            }
        }
        catch (Exception ex)
        {
            log.Error($"UpdateBot error: {ex}");
            throw;
        }
    }

    public string GenerateAllBotsSetupScript()
    {
        throw new NotSupportedException("Bot setup script generation is not supported");
    }
}
