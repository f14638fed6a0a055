using UnityEngine;

/// <summary>
/// The device's memory class.
/// </summary>
public static class DeviceMemory
{
	/// <summary>
	/// A device reports somewhat less than it has installed, so 1.5 GB and up counts as a 2 GB
	/// class device.
	/// </summary>
	private const int LargeMemoryMB = 1536;

	public static bool IsLarge
	{
		get { return SystemInfo.systemMemorySize >= LargeMemoryMB; }
	}
}
