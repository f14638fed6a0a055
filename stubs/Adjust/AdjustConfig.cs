// Stands in for the Adjust SDK: com.adjust.sdk.AdjustConfig, the settings Adjust.start is given.
namespace com.adjust.sdk
{
	public class AdjustConfig
	{
		internal readonly string AppToken;
		internal readonly AdjustEnvironment Environment;
		internal AdjustLogLevel? LogLevel;

		public AdjustConfig(string appToken, AdjustEnvironment environment)
		{
			AppToken = appToken;
			Environment = environment;
		}

		public void setLogLevel(AdjustLogLevel logLevel)
		{
			LogLevel = logLevel;
		}
	}
}
