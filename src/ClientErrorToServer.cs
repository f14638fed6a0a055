/*
 * Builds an error report and posts it to the game server. An indented JSON object describing the
 * device, memory, language and timings is written into a StringBuilder. It is then sent as the
 * system form field, alongside the given message and trace.
 */
using UnityEngine;
using Newtonsoft.Json;
using System.Text;
using System.IO;

public class ClientErrorToServer
{
    public static void Send(string message, string trace)
    {
        StringBuilder builder = new StringBuilder();
        StringWriter writer = new StringWriter(builder);
        JsonWriter jsonWriter = new JsonTextWriter(writer);
        jsonWriter.Formatting = Formatting.Indented;
        
        jsonWriter.WriteStartObject();
        jsonWriter.WritePropertyName("System Language");
		// Enum.GetName turns the SystemLanguage value into its name, such as English, instead of a
		// number.
		jsonWriter.WriteValue(System.Enum.GetName(typeof(SystemLanguage), Application.systemLanguage));
        jsonWriter.WritePropertyName("clientTime");
        jsonWriter.WriteValue(System.DateTime.Now.ToString());
        jsonWriter.WritePropertyName("gameTime");
        jsonWriter.WriteValue(System.DateTime.Now.ToString());
        jsonWriter.WritePropertyName("timeSinceLevelLoad");
        jsonWriter.WriteValue(Time.timeSinceLevelLoad);
        jsonWriter.WritePropertyName("operatingSystem");
        jsonWriter.WriteValue(SystemInfo.operatingSystem);
        jsonWriter.WritePropertyName("deviceModel");
        jsonWriter.WriteValue(SystemInfo.deviceModel);
        jsonWriter.WritePropertyName("deviceName");
        jsonWriter.WriteValue(SystemInfo.deviceName);
        jsonWriter.WritePropertyName("graphicsMemorySize");
        // Unity reports these memory sizes in megabytes; they are written here as strings.
        jsonWriter.WriteValue(SystemInfo.graphicsMemorySize.ToString());
        jsonWriter.WritePropertyName("systemMemorySize");
        jsonWriter.WriteValue(SystemInfo.systemMemorySize.ToString());
        jsonWriter.WritePropertyName("usedHeapSize");
        jsonWriter.WriteValue(Profiler.usedHeapSize.ToString());
        jsonWriter.WriteEndObject();

        WWWForm form = new WWWForm();
        form.AddField("message", message);
        form.AddField("trace", trace);
        form.AddField("system", builder.ToString());
        // No callback is given to the post, so its outcome is not handled here.
        Net.HTTP.Post("/api/game/client_error_report", form);
    }
}
