using UnityEngine;

/// <summary>
/// What the app reports about itself: its identifier, its version and the device's id.
/// </summary>
public static class BundleInfo
{
	public static string Identifier
	{
		get { return Application.bundleIdentifier; }
	}

	/// <summary>
	/// The version shown to players ("1.2.0").
	/// </summary>
	public static string ShortVersion
	{
		get { return Application.version; }
	}

	public static string Udid
	{
		get { return SystemInfo.deviceUniqueIdentifier; }
	}
}
