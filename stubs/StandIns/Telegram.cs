// Stand-in for the Telegram Bot API: it takes sendMessage calls and keeps the messages in memory,
// answering with the message as the Bot API does. Not the real service; nothing is delivered.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace StandIns;

public static class Telegram
{
    /// <summary>Every message taken, in order.</summary>
    public static readonly ConcurrentQueue<(string Token, string ChatId, string Text)> Sent = new();

    public static void Map(WebApplication app)
    {
        app.MapPost("/bot{token}/sendMessage", async (string token, HttpRequest request) =>
        {
            var body = JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync())!;
            var chatId = body["chat_id"]!.ToString();
            var text = (string)body["text"]!;
            Sent.Enqueue((token, chatId, text));
            return Results.Json(new JsonObject
            {
                ["ok"] = true,
                ["result"] = new JsonObject
                {
                    ["message_id"] = Sent.Count,
                    ["date"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                    ["chat"] = new JsonObject { ["id"] = long.Parse(chatId), ["type"] = "private" },
                    ["text"] = text
                }
            });
        });
    }
}
