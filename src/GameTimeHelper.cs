using System;
using System.Text;

/// <summary>
/// Day boundaries, the clock check and the texts of durations on the game's clock. Unit texts come
/// from the GameTime.* localization keys, each shown after its number ("3" + "GameTime.Hour").
/// </summary>
public static class GameTimeHelper
{
	private const int SecondsPerMinute = 60;
	private const int SecondsPerHour = 60 * SecondsPerMinute;
	private const int SecondsPerDay = 24 * SecondsPerHour;

	//======================================================================
	// Day
	//======================================================================
	/// <summary>
	/// Midnight of today plus days on the game's clock, in BaseTime's offset. 0 is today's start, 1
	/// the start of tomorrow.
	/// </summary>
	public static GameTime BeginningOfDay(int days = 0)
	{
		DateTime today = GameTime.Now.Date;
		return new GameTime(new DateTimeOffset(today.AddDays(days), GameTime.BaseTime.Offset));
	}

	//======================================================================
	// Cheat
	//======================================================================
	/// <summary>
	/// True when the game's clock and serverTime differ by more than toleranceSeconds either way,
	/// which is what moving the device clock while the game is away does.
	/// </summary>
	public static bool CheckCheat(DateTimeOffset serverTime, int toleranceSeconds)
	{
		long difference = GameTime.Now.ToUnixTimeSeconds() - serverTime.ToUnixTimeSeconds();
		return Math.Abs(difference) > toleranceSeconds;
	}

	//======================================================================
	// Text
	//======================================================================
	/// <summary>
	/// A duration in its two largest units from the largest that is not zero: 90061 s gives
	/// 1 day 1 hour, 3725 s 1 hour 2 minutes, 125 s 2 minutes 5 seconds, 42 s 42 seconds. With
	/// withoutSeconds the seconds are rounded up into minutes and never shown (42 s gives 1 minute).
	/// A negative duration reads as 0.
	/// </summary>
	public static string GetTimeText(int seconds, bool withoutSeconds = false)
	{
		if (seconds < 0) seconds = 0;
		if (withoutSeconds)
		{
			seconds = (seconds + SecondsPerMinute - 1) / SecondsPerMinute * SecondsPerMinute;
		}

		int days = seconds / SecondsPerDay;
		int hours = seconds % SecondsPerDay / SecondsPerHour;
		int minutes = seconds % SecondsPerHour / SecondsPerMinute;
		int secs = seconds % SecondsPerMinute;

		StringBuilder text = new StringBuilder();
		if (days > 0)
		{
			Append(text, days, "GameTime.Day");
			Append(text, hours, "GameTime.Hour");
		}
		else if (hours > 0)
		{
			Append(text, hours, "GameTime.Hour");
			Append(text, minutes, "GameTime.Minute");
		}
		else if (minutes > 0 || withoutSeconds)
		{
			Append(text, minutes, "GameTime.Minute");
			if (!withoutSeconds) Append(text, secs, "GameTime.Second");
		}
		else
		{
			Append(text, secs, "GameTime.Second");
		}
		return text.ToString();
	}

	/// <summary>
	/// How long ago, in the largest whole unit: 3 days ago, 5 hours ago, 12 minutes ago. Anything
	/// under two minutes reads as 1 minute ago.
	/// </summary>
	public static string GetAboutTimeText(int seconds)
	{
		StringBuilder text = new StringBuilder();
		if (seconds >= SecondsPerDay)
		{
			Append(text, seconds / SecondsPerDay, "GameTime.Day");
		}
		else if (seconds >= SecondsPerHour)
		{
			Append(text, seconds / SecondsPerHour, "GameTime.Hour");
		}
		else
		{
			Append(text, Math.Max(1, seconds / SecondsPerMinute), "GameTime.Minute");
		}
		text.Append(Localization.Get("GameTime.Ago"));
		return text.ToString();
	}

	private static void Append(StringBuilder text, int amount, string unitKey)
	{
		text.Append(amount);
		text.Append(Localization.Get(unitKey));
	}
}
