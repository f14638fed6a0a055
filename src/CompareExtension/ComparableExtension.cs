using System;

namespace CompareExtension
{
	/// <summary>
	/// Range checks on anything comparable.
	/// </summary>
	public static class ComparableExtension
	{
		/// <summary>
		/// True when min &lt;= value &lt;= max, both ends included: 3.IsBetween(1, 3) is true.
		/// </summary>
		public static bool IsBetween<T>(this T value, T min, T max) where T : IComparable<T>
		{
			return value.CompareTo(min) >= 0 && value.CompareTo(max) <= 0;
		}
	}
}
