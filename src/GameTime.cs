using System;
using System.Globalization;
using Newtonsoft.Json;

/// <summary>
/// A moment on the game's clock, which follows the server. BaseTime is the server time taken from
/// the environment; Now is BaseTime plus the time the device clock has run since it was set. The
/// calendar parts (Date, Day, Hour, ...) and ToString read the moment in BaseTime's offset, the
/// server's, so day boundaries are the server's whatever offset a time arrived in. JSON carries it
/// as an ISO 8601 string (GameTimeConverter).
/// </summary>
[JsonConverter(typeof(GameTimeConverter))]
public struct GameTime
{
	//======================================================================
	// Clock
	//======================================================================
	private static DateTimeOffset baseTime = DateTimeOffset.Now;
	private static DateTime baseSetAt = DateTime.UtcNow;

	/// <summary>
	/// Until the environment sets it, the device clock stands in for the server's.
	/// </summary>
	public static DateTimeOffset BaseTime
	{
		get { return baseTime; }
		set
		{
			baseTime = value;
			baseSetAt = DateTime.UtcNow;
		}
	}

	/// <summary>
	/// Moving the device clock moves Now by as much; GameTimeHelper.CheckCheat compares it with the
	/// server to catch that.
	/// </summary>
	public static GameTime Now
	{
		get { return new GameTime(baseTime + (DateTime.UtcNow - baseSetAt)); }
	}

	//======================================================================
	// Value
	//======================================================================
	private readonly DateTimeOffset value;

	public GameTime(DateTimeOffset value)
	{
		this.value = value;
	}

	public static explicit operator GameTime(DateTimeOffset value)
	{
		return new GameTime(value);
	}

	/// <summary>
	/// ISO 8601 or any form DateTimeOffset reads. A time without an offset is taken in BaseTime's
	/// offset.
	/// </summary>
	public static GameTime Parse(string s)
	{
		DateTime parsed = DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
		if (parsed.Kind == DateTimeKind.Unspecified)
		{
			return new GameTime(new DateTimeOffset(parsed, baseTime.Offset));
		}
		return new GameTime(new DateTimeOffset(parsed));
	}

	private DateTimeOffset InGameOffset
	{
		get { return value.ToOffset(baseTime.Offset); }
	}

	//======================================================================
	// Calendar
	//======================================================================
	/// <summary>
	/// Midnight of the day, as an offset-less DateTime in BaseTime's offset.
	/// </summary>
	public DateTime Date { get { return InGameOffset.Date; } }
	public int Day { get { return InGameOffset.Day; } }
	public int Hour { get { return InGameOffset.Hour; } }

	//======================================================================
	// Arithmetic
	//======================================================================
	public GameTime AddDays(double days) { return new GameTime(value.AddDays(days)); }
	public GameTime AddHours(double hours) { return new GameTime(value.AddHours(hours)); }
	public GameTime AddSeconds(double seconds) { return new GameTime(value.AddSeconds(seconds)); }

	public static GameTime operator +(GameTime time, TimeSpan span) { return new GameTime(time.value + span); }
	public static TimeSpan operator -(GameTime left, GameTime right) { return left.value - right.value; }

	//======================================================================
	// Comparison
	//======================================================================
	public static int Compare(GameTime left, GameTime right)
	{
		return DateTimeOffset.Compare(left.value, right.value);
	}

	public int CompareTo(GameTime other)
	{
		return Compare(this, other);
	}

	public static bool operator <(GameTime left, GameTime right) { return left.value < right.value; }
	public static bool operator >(GameTime left, GameTime right) { return left.value > right.value; }
	public static bool operator <=(GameTime left, GameTime right) { return left.value <= right.value; }
	public static bool operator >=(GameTime left, GameTime right) { return left.value >= right.value; }

	//======================================================================
	// Conversion
	//======================================================================
	public long ToUnixTimeSeconds()
	{
		return value.ToUnixTimeSeconds();
	}

	/// <summary>
	/// The moment in the device's offset.
	/// </summary>
	public DateTimeOffset ToLocalTime()
	{
		return value.ToLocalTime();
	}

	/// <summary>
	/// The moment in UTC; ToString("R") of it is the HTTP date form.
	/// </summary>
	public DateTimeOffset ToUniversalTime()
	{
		return value.ToUniversalTime();
	}

	/// <summary>
	/// ISO 8601 in BaseTime's offset, e.g. "2015-06-01T12:00:00.0000000+09:00"; Parse reads it back.
	/// </summary>
	public override string ToString()
	{
		return InGameOffset.ToString("o", CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// The moment in BaseTime's offset, in a date format such as "M/d" (or "R", the HTTP date in UTC).
	/// </summary>
	public string ToString(string format)
	{
		return InGameOffset.ToString(format, CultureInfo.InvariantCulture);
	}

}
