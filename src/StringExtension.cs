/// <summary>
/// "{0}/{1}".F(a, b) is string.Format("{0}/{1}", a, b).
/// </summary>
public static class StringExtension
{
	public static string F(this string format, params object[] args)
	{
		return string.Format(format, args);
	}
}
