// Stands in for the Unity engine: UnityEngine.SystemInfo, describing the machine the program runs on.
using System;

namespace UnityEngine
{
	public static class SystemInfo
	{
		public static string operatingSystem { get { return Environment.OSVersion.VersionString; } }
		public static string deviceName { get { return Environment.MachineName; } }
		public static string deviceModel { get { return "dotnet " + Environment.Version; } }
		public static string deviceUniqueIdentifier
		{
			get
			{
				string id = PlayerPrefs.GetString("__deviceUniqueIdentifier", "");
				if (id.Length == 0)
				{
					id = Guid.NewGuid().ToString("N");
					PlayerPrefs.SetString("__deviceUniqueIdentifier", id);
					PlayerPrefs.Save();
				}
				return id;
			}
		}
		public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
		/// <summary>
		/// This is fixed at 512 here, whereas Unity reports the graphics device's memory in
		/// megabytes.
		/// </summary>
		public static int graphicsMemorySize { get { return 512; } }
	}
}
