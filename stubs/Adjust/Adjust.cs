// Stands in for the Adjust SDK: com.adjust.sdk.Adjust. Analytics are not sent anywhere: each call
// prints what was asked on standard output and does nothing else.
using System;

namespace com.adjust.sdk
{
	public class Adjust
	{
		public static void start(AdjustConfig adjustConfig)
		{
			Console.WriteLine("[Adjust] start app token " + adjustConfig.AppToken
				+ ", environment " + adjustConfig.Environment + ", log level " + adjustConfig.LogLevel);
		}

		public static void trackEvent(AdjustEvent adjustEvent)
		{
			string line = "[Adjust] trackEvent " + adjustEvent.EventToken;
			if (adjustEvent.Currency != null) {
				line += ", revenue " + adjustEvent.Revenue + " " + adjustEvent.Currency;
			}
			Console.WriteLine(line);
		}
	}
}
