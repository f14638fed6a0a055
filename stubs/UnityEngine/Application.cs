// Stands in for the Unity engine: UnityEngine.Application (scene loading, log callbacks, paths, platform).
using System;
using System.Diagnostics;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		static LogCallback s_LogCallback;
		static LogCallback s_LogCallbackThreaded;
		internal static string s_LoadedLevelName = "";

		//==== Scenes

		public static string loadedLevelName { get { return s_LoadedLevelName; } }

		// The scene is built at the start of the next frame, after every object not kept by DontDestroyOnLoad
		// is destroyed.
		public static void LoadLevel(string name)
		{
			if (!EngineLoop.HasScene(name))
			{
				Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			EngineLoop.RequestScene(name, null);
		}
		public static void LoadLevel(int index) { LoadLevel(EngineLoop.SceneName(index) ?? index.ToString()); }

		public static AsyncOperation LoadLevelAsync(string name)
		{
			AsyncOperation op = new AsyncOperation();
			if (!EngineLoop.HasScene(name))
			{
				Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
				op.m_IsDone = true;
				return op;
			}
			EngineLoop.RequestScene(name, op);
			return op;
		}

		//==== Log callbacks

		public static void RegisterLogCallback(LogCallback handler) { s_LogCallback = handler; }
		public static void RegisterLogCallbackThreaded(LogCallback handler) { s_LogCallbackThreaded = handler; }

		// RegisterLogCallback's handler hears the main thread; the threaded one hears every thread.
		internal static void CallLogCallbacks(string message, string stackTrace, LogType type)
		{
			LogCallback main = s_LogCallback;
			LogCallback threaded = s_LogCallbackThreaded;
			try
			{
				if (main != null && Environment.CurrentManagedThreadId == EngineLoop.s_MainThreadId) main(message, stackTrace, type);
				if (threaded != null) threaded(message, stackTrace, type);
			}
			catch (Exception e)
			{
				Console.Out.WriteLine("[Exception] " + e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
			}
		}

		//==== Paths and platform

		public static string persistentDataPath { get { return Folder("files"); } }
		public static string temporaryCachePath { get { return Folder("cache"); } }
		/// <summary>
		/// The running program's base folder, where Unity on Android gives the path of the APK.
		/// </summary>
		public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }

		static string Folder(string name)
		{
			string path = Path.Combine(EngineLoop.DataRoot, name);
			Directory.CreateDirectory(path);
			return path;
		}

		/// <summary>
		/// Always Android; Unity reports the platform the player actually runs on.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		// Unity's default player settings: bundle identifier "com.Company.ProductName", version "1.0".
		public static string bundleIdentifier { get { return "com.Company.ProductName"; } }
		public static string version { get { return "1.0"; } }
		/// <summary>
		/// Always Japanese, where Unity reports the device's language.
		/// </summary>
		public static SystemLanguage systemLanguage { get { return SystemLanguage.Japanese; } }
		public static int targetFrameRate { get; set; } = -1;

		public static void OpenURL(string url)
		{
			// Only prints the URL to the console; Unity hands it to the system to open.
			Console.Out.WriteLine("[OpenURL] " + url);
		}

		public static void Quit()
		{
			PlayerPrefs.Save();
			foreach (GameObject root in EngineLoop.Roots)
				root.BroadcastMessage("OnApplicationQuit", SendMessageOptions.DontRequireReceiver);
			EngineLoop.QuitRequested = true;
		}
	}
}
