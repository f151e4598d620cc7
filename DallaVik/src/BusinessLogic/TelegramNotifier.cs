using Autofac;
using BusinessLogic.Services.Settings;
using DallaVik;
using Serilog;
using Telegram.Bot;

namespace BusinessLogic;

/// <summary>
/// Sends alert messages to the Telegram chat of the settings through the bot of the settings.
/// Telegram:ApiUrl points it at another Bot API server than Telegram's, such as the stand-in.
/// </summary>
public class TelegramNotifier
{
    private static readonly ILogger log = Log.ForContext<TelegramNotifier>();

    /// <summary>Without a bot token and a chat, the message is only logged.</summary>
    public async Task SendMessageAsync(string text)
    {
        var settings = Program.Container.Resolve<SettingsService>();
        var token = settings.GetValue("Telegram.BotToken");
        var chat = settings.GetValue("Telegram.ChatId");
        if (string.IsNullOrEmpty(token) || string.IsNullOrEmpty(chat))
        {
            log.Warning("Telegram is not set up, so this message is not sent: {Text}", text);
            return;
        }
        var bot = new TelegramBotClient(new TelegramBotClientOptions(token, settings.GetValue("Telegram:ApiUrl")));
        await bot.SendMessage(long.Parse(chat), text);
    }
}
