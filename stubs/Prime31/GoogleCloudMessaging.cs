// Stands in for the Prime31 Google Cloud Messaging plug-in: GoogleCloudMessaging. There are no push
// messages here: each call prints what was asked on standard output and does nothing else, so no
// registration ever succeeds.
using System;

public class GoogleCloudMessaging
{
	public static void cancelAll()
	{
		Console.WriteLine("[GoogleCloudMessaging] cancelAll");
	}

	public static void register(string senderId)
	{
		Console.WriteLine("[GoogleCloudMessaging] register sender " + senderId);
	}
}
