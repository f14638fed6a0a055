using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

/// <summary>
/// Reads a response body as JSON into T, streaming from the bytes rather than building one big
/// string (the master data is large). GameTime fields read through GameTimeConverter. With async
/// the reading runs on a worker thread and onComplete comes back on the main thread; otherwise
/// onComplete runs before Deserialize returns, and a body that does not read throws to the caller.
/// </summary>
public static class JsonStreamDeserializer
{
	public static void Deserialize<T>(ZaldeTia.HTTP http, Action<T> onComplete, bool async = false)
	{
		byte[] data = http.response.Data;
		if (!async)
		{
			onComplete(Read<T>(data));
			return;
		}

		Task.Run(() => {
			try
			{
				T model = Read<T>(data);
				UniRx.Scheduler.MainThread.Schedule(() => onComplete(model));
			}
			catch (Exception e)
			{
				UniRx.Scheduler.MainThread.Schedule(() => UnityEngine.Debug.LogException(e));
			}
		});
	}

	private static T Read<T>(byte[] data)
	{
		using (MemoryStream stream = new MemoryStream(data ?? new byte[0]))
		using (StreamReader text = new StreamReader(stream, Encoding.UTF8))
		using (JsonTextReader reader = new JsonTextReader(text))
		{
			JsonSerializer serializer = JsonSerializer.CreateDefault();
			serializer.Converters.Add(new GameTimeConverter());
			return serializer.Deserialize<T>(reader);
		}
	}
}
