// Stands in for the Unity engine: UnityEngine.Debug. Messages go to standard output with their level
// ("[Error] ...") and to the callbacks registered with Application.RegisterLogCallback(Threaded).
using System;
using System.Diagnostics;

namespace UnityEngine
{
	public static class Debug
	{
		static readonly object s_Lock = new object();

		public static void Log(object message) { Write(LogType.Log, message, null); }
		/// <summary>
		/// The context argument is ignored here; in Unity it links the message to that object in
		/// the Console window.
		/// </summary>
		public static void Log(object message, Object context) { Write(LogType.Log, message, context); }
		public static void LogWarning(object message) { Write(LogType.Warning, message, null); }
		public static void LogWarning(object message, Object context) { Write(LogType.Warning, message, context); }
		public static void LogError(object message) { Write(LogType.Error, message, null); }
		public static void LogError(object message, Object context) { Write(LogType.Error, message, context); }

		public static void LogException(Exception exception) { LogException(exception, null); }
		public static void LogException(Exception exception, Object context)
		{
			if (exception == null) return;
			string message = exception.GetType().Name + ": " + exception.Message;
			Emit(LogType.Exception, message, exception.StackTrace ?? "");
		}

		static void Write(LogType type, object message, Object context)
		{
			string text = message == null ? "Null" : message.ToString();
			Emit(type, text, new StackTrace(2, true).ToString());
		}

		static void Emit(LogType type, string message, string stackTrace)
		{
			string line = "[" + type + "] " + message;
			if (type == LogType.Exception && stackTrace.Length > 0) line += "\n" + stackTrace;
			lock (s_Lock)
			{
				Console.Out.WriteLine(line);
				Console.Out.Flush();
			}
			Application.CallLogCallbacks(message, stackTrace, type);
		}
	}

	public enum LogType
	{
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4
	}
}
