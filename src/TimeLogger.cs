/*
 * Logs messages prefixed with the seconds since Init, e.g. Init at 12.5 and Log at 14.25 prints
 * "1.750 : message".
 */
using UnityEngine;

public class TimeLogger
{
	static float start;
	public static void Init()
	{
		start = Time.realtimeSinceStartup;
	}

	public static void Log(string message)
	{
		Debug.Log((Time.realtimeSinceStartup - start).ToString("0.000") + " : " + message);
	}

}
