/*
 * Names the analysis strategies and maps each to a run interval, a skill name and a slash-command
 * prompt. Scheduled leaves out Custom, the one valid key without a nonzero interval.
 */
namespace BusinessObjects.BusinessObjects;

public static class StrategyKey
{
	public const string Default = "default";
	public const string Python  = "python";
	public const string Graph   = "graph";
	public const string Custom  = "custom";
	public const string Global  = "global";

	public static readonly IReadOnlyList<string> All = new[] { Default, Python, Graph, Custom, Global };

	public static readonly IReadOnlyList<string> Scheduled = new[] { Default, Python, Graph, Global };

	public static bool IsValid(string strategy)
	{
		// Matching is exact and case-sensitive, so "Python" is invalid.
		return !string.IsNullOrEmpty(strategy) && (strategy == Default || strategy == Python || strategy == Graph || strategy == Custom || strategy == Global);
	}

	public static TimeSpan IntervalFor(string strategy)
	{
		// Custom and any unknown string get TimeSpan.Zero.
		return strategy switch
		{
			Python  => TimeSpan.FromHours(2),
			Graph   => TimeSpan.FromHours(2),
			Default => TimeSpan.FromHours(4),
			Global  => TimeSpan.FromHours(4),
			_       => TimeSpan.Zero
		};
	}

	public static string SkillFor(string strategy)
	{
		// Unknown strings fall back to the default skill rather than failing.
		return strategy switch
		{
			Python  => "recommend-opt",
			Graph   => "recommend-smartm",
			Default => "recommend-default",
			Custom  => "recommend-custom",
			Global  => "recommend-global",
			_       => "recommend-default"
		};
	}

	public static string PromptFor(string strategy, string symbol)
	{
		return $"/{SkillFor(strategy)} {symbol}";
	}

	public static string PromptFor(string strategy, string symbol, string timeframe)
	{
		// A blank timeframe gives the short form, e.g. PromptFor("graph", "BTCUSDT") yields
		// "/recommend-smartm BTCUSDT".
		if (string.IsNullOrWhiteSpace(timeframe)) return PromptFor(strategy, symbol);

		return $"/{SkillFor(strategy)} {symbol} — use {timeframe} as the working/entry timeframe: " +
		       $"build the recommendation on the {timeframe} chart and size entry, SL and TP for {timeframe} swings.";
	}
}
